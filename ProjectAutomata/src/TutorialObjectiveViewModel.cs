/*
 * Presents one objective in the tutorial panel as active, completed or not yet completed, read
 * from the tutorial manager's current step.
 */
namespace ProjectAutomata
{
    public class TutorialObjectiveViewModel
    {
        public int Order { get; set; }
        public TutorialObjective objective { get; set; }
        public string objectiveDescription { get; set; }
        public bool isActive
        {
            get
            {
                var step = TutorialManager.instance.step;
                TutorialObjective firstVisibleObjective = null;
                // The active objective is the first visible one at or after the current objective:
                // with [A hidden, B, C] and A current, B is active. When all objectives are done,
                // the index is -1 and nothing is active.
                int start = System.Array.IndexOf(step.objectives, TutorialManager.instance.objective);
                if (start < 0)
                    return false;
                for (int i = start ; i < step.objectives.Length;  i++)
                    if (step.objectives[i].visibleInTutorialUI)
                    {
                        firstVisibleObjective = step.objectives[i];
                        break;
                    }
                return objective == firstVisibleObjective;
            }
        }
        public bool isCompleted { get => !isActive && TutorialManager.instance.IsObjectiveCompleted(objective); }
        public bool isNotCompleted { get => !isActive && !TutorialManager.instance.IsObjectiveCompleted(objective); }
    }
}

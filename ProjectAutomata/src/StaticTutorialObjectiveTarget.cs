using UI.DataBindings;


namespace ProjectAutomata
{
    /// <summary>
    /// Used for markers created at run time, which have no objective guid and are matched on every
    /// objective.
    /// </summary>
    public class StaticTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            // ignore the guid and all other checks from base implementation
            return true;
        }
    }
}

/*
 * On activation, completes the research of the configured tech-tree unlock for the active actor,
 * then reports completion on the first poll.
 */
namespace ProjectAutomata
{
    [TutorialObjectiveName("Grant Unlock")]
    public class GrantUnlockTutorialObjective : TutorialObjective
    {
        [GameDataObjectProperty(typeof(TechTreeUnlock))] public TechTreeUnlock unlock;

        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            // The unlock goes to whichever actor is Player.activeActor at activation.
            Player.activeActor.techTree.research.CompleteResearch(unlock);
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

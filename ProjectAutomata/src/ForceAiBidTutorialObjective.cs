/*
 * On activation, asks the first AI player to place an auction bid if any AI player exists and it
 * has an auctions agent. The first poll then completes the objective.
 */
namespace ProjectAutomata
{
    [TutorialObjectiveName("Force AI Bid")]
    public class ForceAiBidTutorialObjective : TutorialObjective
    {
        public bool claimReward = true;
        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            // Returning early avoids indexing into an empty AI player list.
            if (ManagerBehaviour<AiPlayerManager>.instance.aiPlayers.count == 0) return;
            ManagerBehaviour<AiPlayerManager>.instance.aiPlayers[0].Get<IAuctionsAgent>()?.MakeBid();
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

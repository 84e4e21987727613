/*
 * Runs the base activation and then completes on the first poll.
 */
using System.Linq;

namespace ProjectAutomata
{
    [TutorialObjectiveName("End Growth Contract (Invest)")]
    public class EndGrowthContractTutorialObjective : TutorialObjective
    {
        public string settlementName;
        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();

            // First throws InvalidOperationException when no settlement has that name, so a wrong
            // name fails activation.
            var settlement = ManagerBehaviour<SettlementManager>.instance.settlements.First(x => x.settlementName == settlementName);
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

/*
 * On activation, starts the advancement of the settlement named settlementName on behalf of the
 * permit owner of that settlement's region. The objective then completes on the first poll,
 * without waiting for the advancement.
 */
using System.Linq;


namespace ProjectAutomata
{
    [TutorialObjectiveName("Force Growth Contract")]
    public class ForceGrowthContractTutorialObjective : TutorialObjective
    {
        public string settlementName;
        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();

            // First throws InvalidOperationException when no settlement has that name, aborting
            // activation before anything starts.
            var city = ManagerBehaviour<SettlementManager>.instance.settlements.First(x => x.settlementName == settlementName);

            var advancement = city.advancement;
            advancement.StartAdvancement(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(city.region));
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

/*
 * On activation, makes the settlement named settlementName offer a new contract for the configured
 * product. The objective then completes on the first poll.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace ProjectAutomata
{
    [TutorialObjectiveName("Offer Contract")]
    public class OfferContractTutorialObjective : TutorialObjective
    {
        public string settlementName;
        [GameDataObjectProperty(typeof(ProductDefinition))] public ProductDefinition product;

        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            // First throws InvalidOperationException if no settlement carries that name, which
            // aborts activation before any contract is offered.
            var city = ManagerBehaviour<SettlementManager>.instance.settlements.First(x => x.settlementName == settlementName);

            city.contracts.OfferNewContract(product);
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

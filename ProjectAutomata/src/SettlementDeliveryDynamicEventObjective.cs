/*
 * Delivery objective tied to the event region's settlement. The description names the settlement
 * and lists the product targets, and the targeted building is the region's regional building. The
 * remaining need for a product comes from the event's settlement delivery checker.
 */
using UnityEngine;

namespace ProjectAutomata {
    
    [CreateAssetMenu(menuName = "Project Automata/Settlement Delivery World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class SettlementDeliveryDynamicEventObjective : ProductTargetDynamicEventObjective, ITargetedObjective  {
        private const string SETTLEMENT_FORMAT_PARAM = "%s"; 

        public override string Description(DynamicWorldEvent dynamicEvent) {
            return descriptionText.Replace(SETTLEMENT_FORMAT_PARAM, dynamicEvent.region.settlement.settlementName)
                .Replace(PRODUCTS_FORMAT_PARAM, GenerateProductList());
        }

        public Building GetTargetBuilding(DynamicWorldEvent dynamicWorldEvent) {
            return dynamicWorldEvent.region.regionalBuilding;
        }

        public override int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition) {
            var checker = dynamicWorldEvent.objectiveChecker as WorldEventObjectiveCheckerSettlementDelivery;
            // Returns 0 when the event's checker is of another type.
            return checker?.NeededProductAmount(dynamicWorldEvent, definition, false) ?? 0;
        }
    }
}

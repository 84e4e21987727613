/*
 * Product target objective whose remaining need is the total, across all targets, of each authored
 * amount minus what the event's product generation checker reports as generated.
 */
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Project Automata/Product Generation World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class ProductGenerationDynamicEventObjective : ProductTargetDynamicEventObjective {
        public override int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition) {
            int total = 0;
            foreach (ObjectiveProductTarget productTarget in productTargets) {
                // If the checker is another type, the subtraction yields null and ?? turns that
                // term into 0. Example: amount 50 with 20 generated adds 30.
                total += (productTarget.amount -
                         (dynamicWorldEvent.objectiveChecker as WorldEventObjectiveCheckerProductGeneration)?.GetGeneratedProduct(dynamicWorldEvent, productTarget)) ?? 0;
            }

            return total;
        }
    }
}

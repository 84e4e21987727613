/*
 * Objective asset with no goal to track; its description is always the fixed text "DO NOTHING",
 * whatever the event.
 */
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Project Automata/Empty World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class EmptyDynamicEventObjective : DynamicEventObjective {
        public override string Description(DynamicWorldEvent dynamicEvent) {
            return "DO NOTHING";
        }
    }
}

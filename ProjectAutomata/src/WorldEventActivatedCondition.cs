/*
 * Passes world event activations whose event data is the configured asset. An unset worldEventData
 * accepts every activation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when a world event activates.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/World Event Activated")]
    public class WorldEventActivatedCondition : HelpCondition<WorldEventActivatedEvent>
    {
        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData worldEventData;

        protected override bool Handle(WorldEventActivatedEvent e, IDictionary<string, object> arguments)
        {
            // Compares object references between the configured asset and the activated event's
            // data.
            if (worldEventData && worldEventData != e.activatedEvent.data)
            {
                return false;
            }

            return true;
        }
    }
}

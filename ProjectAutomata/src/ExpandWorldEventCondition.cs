using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user clicks on a world event notification.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Expand World Event")]
    public class ExpandWorldEventCondition : HelpCondition<WorldEventNotificationOpenedEvent>
    {
        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData worldEventData;

        /// <summary>
        /// An unset worldEventData matches the opening of any world event notification.
        /// </summary>
        protected override bool Handle(WorldEventNotificationOpenedEvent e, IDictionary<string, object> arguments)
        {
            if (worldEventData && e.eventData != worldEventData)
            {
                return false;
            }

            return true;
        }
    }
}

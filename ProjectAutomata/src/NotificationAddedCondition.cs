/*
 * Passes notification events whose specification is the configured asset. With no specification
 * set, every notification passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user is notified.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Notification Added")]
    public class NotificationAddedCondition : HelpCondition<NotificationAddedEvent>
    {
        public NotificationSpecification specification;

        protected override bool Handle(NotificationAddedEvent e, IDictionary<string, object> arguments)
        {
            // Compares object references, so a different asset with identical settings fails.
            if (specification && e.notification.specification != specification)
            {
                return false;
            }

            return true;
        }
    }
}

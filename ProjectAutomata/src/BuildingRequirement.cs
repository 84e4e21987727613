/*
 * Builds one Notification in Awake from the assigned specification, targeting the owning building,
 * and reports that same instance each time notifications are requested. With no specification, no
 * notification is ever reported.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [RequireComponent(typeof(BuildingRequirementController))]
    public abstract class BuildingRequirement : BuildingRequirementBase {
        [FormerlySerializedAs("Notification")]
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification notification;

        private Notification _notification;

        /// <summary>
        /// The controller asks only unmet requirements for notifications, so the met state isn't
        /// checked here.
        /// </summary>
        public override void GetNotifications(ICollection<Notification> notifications) {
            if (_notification != null) {
                notifications.Add(_notification);
            }
        }

        protected virtual void Awake() {
            if (!notification) {
                return;
            }

            _notification = new Notification {
                specification = notification,
                target = building
            };
        }
    }
}

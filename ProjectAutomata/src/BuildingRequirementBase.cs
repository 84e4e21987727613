/*
 * Subclasses report IsRequirementMet and supply notifications. Enabling the component registers it
 * with the BuildingRequirementController on its object and disabling unregisters it, so only
 * enabled requirements are checked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [RequireComponent(typeof(BuildingRequirementController))]
    public abstract class BuildingRequirementBase : BuildingBehaviour {
        /// <summary>
        /// When false, a failing requirement can still notify but doesn't clear the building's
        /// RequirementsMet flag.
        /// </summary>
        public bool causesBuildingDeactivation = true;
        public abstract bool IsRequirementMet();
        public abstract void GetNotifications(ICollection<Notification> notifications);

        private LazyComponentRef<BuildingRequirementController> _controller;
        protected BuildingRequirementController controller => _controller.Get(this);

        protected virtual void OnEnable() {
            controller.AddRequirement(this);
        }

        protected virtual void OnDisable() {
            controller.RemoveRequirement(this);
        }
    }
}

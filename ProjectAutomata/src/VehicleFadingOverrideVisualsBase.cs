using System;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// This is a base class for all override behaviours for
    /// player visible mods. Use this base class if you are
    /// going to implement a custom one!
    /// </summary>
    public class VehicleFadingOverrideVisualsBase : VehicleBehaviour, System.IComparable<VehicleFadingOverrideVisualsBase> {
        public UnityEngine.Material fadeMaterial;
        public int priority = 0;

        public event Action onVisualsChange;

        /// <summary>
        /// Override hooks. Subclasses raise onVisualsChange through TriggerVisualsChange when their
        /// visuals change.
        /// </summary>
        public virtual void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context) {}

        public virtual bool AreVisualDirty() { return false; }

        public virtual void OnVehicleRendererInitialized(Renderer renderer) {}

        protected void TriggerVisualsChange() {
            if (onVisualsChange != null)
            {
                onVisualsChange();
            }
        }

        public virtual void OnProductRendererInitialized(Renderer renderer) {}

        /// <summary>
        /// Orders overrides by ascending priority. The other side must not be null.
        /// </summary>
        public int CompareTo(VehicleFadingOverrideVisualsBase other) {
            return priority.CompareTo(other.priority);
        }
    }
}

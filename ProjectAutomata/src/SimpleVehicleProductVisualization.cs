/*
 * Shows one of two models on a vehicle, empty or loaded, according to whether it carries product.
 * When the vehicle is created from the pool, it swaps in themed model instances. After each
 * creation, listeners on the same object, gathered in Awake, are told about both models.
 * onVisualizationUpdate reports each activation change along with whether the changed model was
 * the full one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class SimpleVehicleProductVisualization : VehicleProductVisualizationBase, IVehicleCreatedCallbackReceiver {
        public event Action<GameObject, bool> onVisualizationUpdate;
        private List<IVisualizationChangedListener> _visualsChangedListeners = new List<IVisualizationChangedListener>();

        public GameObject emptyVisualization;
        public GameObject fullVisualization;

        protected override void Awake() {
            base.Awake();
            // Listeners are collected once here, so components added to the object later are not
            // notified.
            GetComponents(_visualsChangedListeners);
        }

        protected override void OnStorageChanged() {
            // Each model is toggled and reported only when its active state differs, so repeated
            // storage changes with the same load fire no events.
            if (emptyVisualization.activeSelf != !isCarryingProduct) {
                emptyVisualization.SetActive(!isCarryingProduct);
                onVisualizationUpdate?.Invoke(emptyVisualization, false);
            }

            if (fullVisualization.activeSelf != isCarryingProduct) {
                fullVisualization.SetActive(isCarryingProduct);
                onVisualizationUpdate?.Invoke(fullVisualization, true);
            }
        }

        public void OnCreated(Vehicle vehicle) {
            // Instantiate the correct visualization prefabs only when the vehicle is created from the pool.
            // This way we can avoid having too many object at the start.
            GameObject emptyVehicleVisualization = ManagerBehaviour<ThemeManager>.instance.theme.GetVisualizationProvider(this.vehicle.prefab)?.GetVariation(0);
            GameObject fullVehicleVisualization = ManagerBehaviour<ThemeManager>.instance.theme.GetVisualizationProvider(this.vehicle.prefab)?.GetVariation(1);

            if (emptyVehicleVisualization) {
                if (emptyVisualization) {
                    Destroy(emptyVisualization);
                }
                emptyVisualization = Instantiate(emptyVehicleVisualization, transform);
            }

            if (fullVehicleVisualization) {
                if (fullVisualization) {
                    Destroy(fullVisualization);
                }
                fullVisualization = Instantiate(fullVehicleVisualization, transform);
            }

            foreach (IVisualizationChangedListener listener in _visualsChangedListeners) {
                listener.OnVisualizationChanged(emptyVisualization);
                listener.OnVisualizationChanged(fullVisualization);
            }
        }
    }
}

/*
 * Honks when the vehicle's current tile has traffic heat at or above criticalTrafficHeat, with a
 * random honkDelay cooldown between honks, and stops the honk once heat falls below that value.
 * Updates are skipped while the vehicle's renderer is known and invisible, or while the heatmap
 * isn't initialized.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class VehicleHonkingSound : VehicleBehaviour, IVehicleMainThreadUpdate, IVisualizationChangedListener {
        public RandomAwait updateInterval;
        public float criticalTrafficHeat = 1f;
        public RangedFloat honkDelay = new RangedFloat(8f, 32f);
        public ProximityBasedAudioSource honkSource;

        private Renderer _vehicleRenderer;
        /// <summary>
        /// Seconds until the next honk; it starts at a random value in Awake.
        /// </summary>
        private float honkCooldown;

        private void Awake() {
            IncreaseCooldown();
        }

        public void OnVisualizationChanged(GameObject visualization) {
            _vehicleRenderer = GetComponentInChildren<MeshRenderer>();
        }

        public void MainThreadUpdate() {
            // _vehicleRenderer stays null until OnVisualizationChanged runs, and until then
            // visibility isn't checked.
            if (_vehicleRenderer && !_vehicleRenderer.isVisible) {
                return;
            }

            TrafficHeatmapManager heatmap = TrafficHeatmapManager.instance;
            if (!heatmap.initialized) {
                return;
            }

            if (!updateInterval.Tick(Time.unscaledTime)) {
                return;
            }

            if (heatmap.GetHeatUnclamped(vehicle.mover.currentTileIndex) >= criticalTrafficHeat) {
                if (honkCooldown <= 0f) {
                    honkSource.seed = vehicle.id;
                    honkSource.Queue();

                    IncreaseCooldown();
                } else {
                    // The cooldown only decreases on frames that pass the update interval while
                    // heat is critical.
                    honkCooldown = Mathf.Max(0f, honkCooldown - Time.deltaTime);
                }
            } else {
                honkSource.Stop();
            }
        }

        private void IncreaseCooldown() {
            honkCooldown = UnityEngine.Random.Range(honkDelay.minValue, honkDelay.maxValue);
        }
    }
}

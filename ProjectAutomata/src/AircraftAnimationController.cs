/*
 * Drives the Traveling, Landing and TakingOff animator flags of an aircraft from its mover's
 * waypoint progress on each main-thread update. The animators belong to the product
 * visualization's two models and are handed over through OnVisualizationChanged. Only animators
 * whose objects are active are updated.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class AircraftAnimationController : VehicleBehaviour, IVisualizationChangedListener, IVehicleMainThreadUpdate {
        private static readonly int Traveling = Animator.StringToHash("Traveling");
        private static readonly int Landing = Animator.StringToHash("Landing");
        private static readonly int TakingOff = Animator.StringToHash("TakingOff");

        private AircraftMover _aircraftMover;
        private SimpleVehicleProductVisualization _vehicleProductVisualization;

        private Animator _cargoAnimator;
        private Animator _noCargoAnimator;

        public void Awake() {
            _vehicleProductVisualization = GetComponent<SimpleVehicleProductVisualization>();
            _aircraftMover = GetComponent<AircraftMover>();
        }

        public void MainThreadUpdate() {
            UpdateAnimatorState();
        }

        private void UpdateAnimatorState() {
            // Take-off covers the first two waypoints and landing covers the last three. With 10
            // waypoints, indices 0–1 take off and 7–9 land. On a path of four waypoints, index 1
            // sets both flags and clears Traveling.
            bool isTakingOff = _aircraftMover.waypointIndex <= 1;
            bool isLanding = _aircraftMover.waypointIndex >= _aircraftMover.waypointCount - 3;

            if (_cargoAnimator && _cargoAnimator.gameObject.activeSelf) {
                _cargoAnimator.SetBool(Traveling, !isLanding && !isTakingOff);
                _cargoAnimator.SetBool(Landing, isLanding);
                _cargoAnimator.SetBool(TakingOff, isTakingOff);
            }

            if (_noCargoAnimator && _noCargoAnimator.gameObject.activeSelf) {
                _noCargoAnimator.SetBool(Traveling, !isLanding && !isTakingOff);
                _noCargoAnimator.SetBool(Landing, isLanding);
                _noCargoAnimator.SetBool(TakingOff, isTakingOff);
            }
        }

        public void OnVisualizationChanged(GameObject visualization) {
            // Any visualization other than the full one is treated as the empty, no-cargo model.
            if (visualization == _vehicleProductVisualization.fullVisualization) {
                _cargoAnimator = visualization.GetComponent<Animator>();
            }
            else {
                _noCargoAnimator = visualization.GetComponent<Animator>();
            }
        }
    }
}

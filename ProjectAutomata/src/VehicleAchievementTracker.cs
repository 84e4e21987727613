/*
 * When a vehicle owned by the active player starts a waypoint move, reports its path length in
 * tiles and its occupied storage slots to two optional stats.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class VehicleAchievementTracker : MonoBehaviour {

        public Stat maxTruckDistance;
        public Stat productsMoved;

        private Vehicle vehicle;

        private void Start() {
            vehicle = GetComponent<Vehicle>();
            // Vehicles with other owners or non-waypoint movers are never subscribed.
            if (ReferenceEquals(vehicle.GetOwner(), Player.activeActor) && vehicle.mover is WaypointMover) {
                ((WaypointMover) vehicle.mover).onVehicleMoveStarted += MoveStarted;
            }
        }

        private void MoveStarted() {
            if (maxTruckDistance) {
                maxTruckDistance.SetValue(vehicle.mover.tilesInPath);
            }
        
            if (productsMoved) {
                productsMoved.SetValue(vehicle.productStorage.occupiedSlots);
            }
        }
    }
}

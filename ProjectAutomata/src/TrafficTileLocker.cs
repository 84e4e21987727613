/*
 * Pairs the vehicle holding a traffic tile lock with the direction it locked that tile in.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public struct TrafficTileLocker
    {
        public Vehicle vehicle;
        public Vector3 direction;

        public TrafficTileLocker(Vehicle vehicle, Vector3 direction)
        {
            this.vehicle = vehicle;
            this.direction = direction;
        }
    }
}

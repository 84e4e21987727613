using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class NetworkManager : MonoBehaviour
    {
        [NonLocalizedField] public string networkName;

        public abstract PathfinderInstance vehiclePathfinder { get; }

        public abstract PathfinderInstance buildingPathfinder { get; }

        public virtual void Awake()
        {
            // Each manager registers under networkName on Awake, so the name must be set before
            // then.
            World.Networks.Register(networkName, this);
        }

        public abstract bool At(int index);

        public abstract bool IsConnected(int index1, int index2);

        /// <summary>
        /// Added to allow network to affect movement speed of objects independently.
        /// Example: a Metro line of one tier would be faster than a Highway even with higher modifier
        /// </summary>
        public virtual float GetMovementCoefficient(int tile, byte layer, IActor actor)
        {
            // A null actor gets no speed change.
            if (actor == null)
                return 1.0f;
            return actor.modifiers.GetVehicleSpeedModifier(this);
        }

        public virtual int CalculateDistance(List<int> path)
        {
            // By default the distance is the number of tiles in the path.
            return path.Count;
        }
    }
}

/*
 * Destroys a vehicle object, leaving a particle effect and a temporary wreck, when a configured
 * condition fires. One condition is no network tile under the vehicle for more than 0.15 seconds;
 * the other is a trigger overlap with a VehicleDeath whose onTriggerEnter flag is set. Neither
 * kills a vehicle standing on a tile that holds a building. Die spreads to every VehicleDeath
 * below it in the hierarchy, and the isDead flag stops each one from running twice.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Vehicle 'death', allows for defining a dump that throws
    /// 'censored' over the map :D
    ///
    /// There is many ways how to trigger death of vehicle. It's
    /// completely object configurable, vehicle death when
    /// no road under vehicle. Or vehicle death on trigger enter etc..
    ///
    /// Each trigger can have several children all with triggers on which
    /// will feed death trigger of parent collider. This allows for triggering
    /// death with several vehicles.
    /// </summary>
    public class VehicleDeath : MonoBehaviour {
        [Header("Conditions")]
        public bool noTileUnderVehicle = false;
        public bool onTriggerEnter = false;

        [Header("Configuration")]
        public bool isChildOfVehicle = false;
        public GameObject particleSystem;
        public float particlesLifetime = 2f;

        public GameObject wreck;

        public float wreckLifetime = 45f;

        /// <summary>
        /// Seconds in a row with no network tile under the vehicle, reset to zero whenever a tile
        /// is found.
        /// </summary>
        private float noTileUnderVehicleSince = 0;

        private bool isDead = false;

        private LazyComponentRef<Vehicle> _vehicle;
        public Vehicle vehicle {
            get { return _vehicle.Get(this); }
        }

        /// <summary>
        /// Resolved on the Vehicle's object, not on this one.
        /// </summary>
        private LazyComponentRef<IMover> _mover;
        public IMover mover {
            get { return _mover.Get(vehicle); }
        }

        /// <summary>
        /// A building on the current tile blocks both trigger deaths and the tile check.
        /// </summary>
        bool CanDie() {
          return !ManagerBehaviour<BuildingManager>.instance.HasBuilding(Tile.GetIndex(transform.position));
        }

        /// <summary>
        /// Only the other collider's onTriggerEnter flag is checked. The other side is replaced by
        /// the nearest VehicleDeath found from its parent upward, so hitting a child part kills the
        /// whole vehicle, and then both sides die.
        /// </summary>
        public void OnTriggerEnter(Collider other) {
          if (!CanDie()) {
            return;
          }
            VehicleDeath otherVehicleDeath = other.GetComponent<VehicleDeath>();
			if (otherVehicleDeath != null && otherVehicleDeath.onTriggerEnter) {
				VehicleDeath parent = (otherVehicleDeath.transform.parent == null)
					? otherVehicleDeath
					: otherVehicleDeath.transform.parent.GetComponentInParent<VehicleDeath>();

                if (parent != null) {
                    otherVehicleDeath = parent;
                }

                otherVehicleDeath.Die();
                Die();
            }
		}

        /// <summary>
        /// Children get callChilds false so they do not walk the hierarchy again;
        /// GetComponentsInChildren also returns this component, hence the filter.
        /// </summary>
        public void Die(bool callChilds = true) {
            if (isDead) {
                return;
            }
            isDead = true;
           Debug.Log("Dying! " + CanDie() + " - " + transform.position + " - " + Tile.GetIndex(transform.position));
            if (callChilds) {
                VehicleDeath[] childs = GetComponentsInChildren<VehicleDeath>()
                    .Where(v => v != this)
                    .ToArray();

                foreach (VehicleDeath curChild in childs) {
                    curChild.Die(false);
                }
            }

            GameObject spawnedParticleSystem = Instantiate(particleSystem);
            spawnedParticleSystem.transform.position = transform.position;
            spawnedParticleSystem.transform.rotation = transform.rotation;
            Destroy(spawnedParticleSystem, particlesLifetime);

            GameObject wreckObject = Instantiate(wreck);
            // The wreck lands one unit to the vehicle's right or left, each with even odds.
            wreckObject.transform.position = transform.position +
                ((Random.value < 0.5f ? 1 : -1) * transform.right);

            wreckObject.transform.rotation = transform.rotation;
            Destroy(wreckObject, wreckLifetime);

            Destroy(gameObject);
        }

        /// <summary>
        /// Skipped while the mover reports being in a tunnel. Example: with a fixed step of 0.02 s,
        /// eight steps without a tile add up to 0.16 s, which is over 0.15 and calls Die; a tile
        /// found on the seventh step resets the count.
        /// </summary>
        void TileUnderVehicleCheck() {
            IMover mover = this.mover;
            if (mover.isInTunnel) {
                return;
            }
            int tileID = mover.currentTileIndex;

            if (!vehicle.networkManager.At(tileID)) {
                noTileUnderVehicleSince += Time.fixedDeltaTime;
            } else {
                noTileUnderVehicleSince = 0;
            }

            if (noTileUnderVehicleSince > 0.15f) {
                Die();
            }
        }

        public void FixedUpdate() {
            if (isChildOfVehicle || !CanDie()) {
                return;
            }

            if (noTileUnderVehicle) {
              TileUnderVehicleCheck();
            }
        }
    }
}

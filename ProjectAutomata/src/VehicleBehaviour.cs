/*
 * Base for components on a vehicle object; the Vehicle on the same game object is found with
 * GetComponent on first access and then cached.
 */
using UnityEngine;

namespace ProjectAutomata {
    public abstract class VehicleBehaviour : MonoBehaviour {
        private Vehicle _vehicle;
        public Vehicle vehicle {
            get {
                if (_vehicle == null) {
                    _vehicle = GetComponent<Vehicle>();
                }

                return _vehicle;
            }
        }
    }
}

/*
 * Spins windmill blades at a rate scaled by the wind zone's main strength and turns the body to
 * match the wind zone's rotation. A custom update manager drives it instead of Unity's Update, and
 * it registers with that manager each time it is enabled.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Windmill : MonoBehaviour, ICustomUpdateble
    {
        [Tooltip("Blade rotation speed in u/seconds * u/s (wind strength)")]
        public Vector3 bladeRotationPerSecondEuler;
        public Transform body;
        public Transform blades;

        void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        GameObject ICustomUpdateble.gameObject => gameObject;

        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;

        public void CustomUpdate()
        {
            // Frames of 0.01 s or less, including paused ones, leave the windmill unchanged.
            if (Time.deltaTime <= 0.01f) return;

            var wind = ManagerBehaviour<DirectionalWindZoneController>.instance;

            var euler = blades.localEulerAngles;
            euler += bladeRotationPerSecondEuler * Time.deltaTime * wind.windZone.windMain;

            // One wrap per frame keeps each angle near ±360: 365 becomes 5.
            euler.x = euler.x > 360f ? euler.x - 360f : (euler.x < -360 ? euler.x + 360f : euler.x);
            euler.y = euler.y > 360f ? euler.y - 360f : (euler.y < -360 ? euler.y + 360f : euler.y);
            euler.z = euler.z > 360f ? euler.z - 360f : (euler.z < -360 ? euler.z + 360f : euler.z);

            blades.localEulerAngles = euler;

            // The body copies the wind zone's local rotation angles.
            body.localEulerAngles = wind.windZone.transform.localEulerAngles;
        }
    }
}

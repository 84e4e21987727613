/*
 * Adds a zoom-dependent speed for movement handlers. GetSpeed lerps from nearSpeed at zoom 0 to
 * farSpeed at zoom 1, for example 275 at 0.5, and then applies the multiplier.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class SpeedBasedCameraMovementInputHandler : CameraMovementInputHandler
    {
        [SerializeField] protected float nearSpeed = 50;
        [SerializeField] protected float farSpeed = 500;

        protected float GetSpeed(float zoom, float speedMultiplier)
        {
            return Mathf.Lerp(nearSpeed, farSpeed, zoom) * speedMultiplier;
        }
    }
}

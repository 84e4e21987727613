/*
 * Joystick-style drag panning. The first pointer movement while the button is held sets an anchor
 * point. After that, the camera moves continuously, at a rate set by how far the pointer sits from
 * the anchor, until the button is released. A drag cannot start over UI, but once started it
 * continues even when the pointer crosses UI.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraPanningInputHandler : SpeedBasedCameraMovementInputHandler
    {
        [SerializeField] private AnimationCurve speedCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton button = null;
        private Vector3? draggingStartPosition;
        
        public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
        {

            var pointerMoved = InputManager.pointerMoved;
            delta = Vector3.zero;

            if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse))
            {
                return false;
            }            

            // Releasing the button clears the anchor, so the next press starts a new drag.
            if (!InputManager.GetButton(button))
            {
                draggingStartPosition = null;
                return false;
            }

            if (!draggingStartPosition.HasValue && Utils.IsPointerOverUI())
            {
                return false;
            }

            if (!draggingStartPosition.HasValue)
            {
                // Setting the anchor returns true with a zero delta. The controller treats this as
                // movement, so this handler claims priority and shows its cursor right away.
                if (pointerMoved)
                {
                    draggingStartPosition = InputManager.pointerPosition;
                    return true;
                }
                return false;
            }

            var screenSpaceDelta = InputManager.pointerPosition - draggingStartPosition.Value;
            // The offset is normalised by half the smaller screen side and capped at length 1. On
            // 1920x1080 that is 540 px: a 270 px offset gives 0.5, and 1080 px gives 1. Each axis
            // then goes through speedCurve with its sign kept.
            var normalizedScreenSpace = 0.5f * Mathf.Min(Screen.width, Screen.height);
            screenSpaceDelta = screenSpaceDelta.normalized * Mathf.Clamp01(screenSpaceDelta.magnitude / normalizedScreenSpace);
            screenSpaceDelta.x = Mathf.Sign(screenSpaceDelta.x) * speedCurve.Evaluate(Mathf.Abs(screenSpaceDelta.x));
            screenSpaceDelta.y = Mathf.Sign(screenSpaceDelta.y) * speedCurve.Evaluate(Mathf.Abs(screenSpaceDelta.y));
            // The result is scaled by the zoom-dependent speed and by unscaled frame time, giving
            // world units per second.
            screenSpaceDelta *= GetSpeed(zoom, speedMultiplier);
            delta = screenSpaceDelta.x * GetSideDirection(targetCamera) + screenSpaceDelta.y * GetForwardDirection(targetCamera);
            delta = delta * Time.unscaledDeltaTime;

            if (GameOptions.mousePanningInvert == OnOffSetting.ON)
            {
                delta *= -1;
            }

            return true;
        }
    }
}

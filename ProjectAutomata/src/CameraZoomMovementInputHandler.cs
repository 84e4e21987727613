/*
 * Moves the camera toward the ground point under the pointer while zooming in, so that point stays
 * closer to where the cursor is. It compares the ground hits at the screen centre and at the
 * pointer, and scales their offset by how much the zoom dropped since the last call. _lastZoom
 * starts at 0.5, so the first call compares against that value.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraZoomMovementInputHandler : CameraMovementInputHandler
    {
        public float speed;

        private readonly Plane groundPlane = new Plane(Vector3.up, 0f);
        private float _lastZoom = 0.5f;

        public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
        {
            // Only a drop in normalised zoom, meaning zooming in, yields a delta. For example,
            // going from 0.5 to 0.45 with the pointer hit 100 units from the centre hit and speed
            // 2 gives a 10-unit move.
            var zoomDelta = _lastZoom - zoom;
            _lastZoom = zoom;
            if (zoomDelta > Mathf.Epsilon)
            {
                var screenCenterPosition = new Vector2(Screen.width, Screen.height) * 0.5f;
                if (GetTargetPosition(targetCamera, screenCenterPosition, out var targetPositionInScreenCenter) &&
                    GetTargetPosition(targetCamera, InputManager.pointerPosition, out var targetPositionInMousePosition))
                {
                    delta = (targetPositionInMousePosition - targetPositionInScreenCenter) * zoomDelta * speed;
                    return true;
                }
            }

            delta = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Intersects with the y=0 plane. It returns false when the ray is parallel to the plane or
        /// points away from it.
        /// </summary>
        private bool GetTargetPosition(Camera targetCamera, Vector2 screenPosition, out Vector3 pos)
        {
            pos = Vector3.zero;
            var ray = targetCamera.ScreenPointToRay(screenPosition);
            if (!groundPlane.Raycast(ray, out var rayDistance))
            {
                return false;
            }
            pos = ray.GetPoint(rayDistance);
            return true;
        }
    }
}

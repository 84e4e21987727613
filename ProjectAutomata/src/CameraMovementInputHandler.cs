/*
 * Base class for input sources that turn input into a world-space movement delta.
 * CameraMovementController polls GetMovementDelta every frame. When a handler reports movement,
 * the controller adds the delta, shows that handler's cursor and passes lockUiInput on to the UI.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class CameraMovementInputHandler : MonoBehaviour
    {
        public Texture2D cursor => _cursor;

        [SerializeField] private Texture2D _cursor;

        /// <summary>
        /// When set, screen-up pans along the camera's up vector instead of its forward vector.
        /// </summary>
        public bool forwardIsUp;
        public bool lockUiInput;

        public abstract bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta);

        protected virtual Vector3 GetForwardDirection(Camera targetCamera)
        {
            return forwardIsUp ? targetCamera.transform.up : targetCamera.transform.forward;
        }

        protected virtual Vector3 GetSideDirection(Camera targetCamera)
        {
            return targetCamera.transform.right;
        }
    }
}

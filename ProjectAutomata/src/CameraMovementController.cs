/*
 * Computes the camera's target ground position each frame; the camera itself is moved from
 * targetPosition elsewhere. UpdateCamera checks three sources in priority order: the look-at-HQ
 * button, then holding the move-to-tile mouse button, then the input handlers. When no handler
 * moves the camera, a followed transform re-centres the target. _targetPosition is shared by
 * handler deltas, immediate LookAt calls and the LookAtAsync glide. animationCoroutine records the
 * one glide in progress, and manual input cancels it.
 */
using System.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraMovementController : CameraController, ICameraMovement
    {
        public Transform targetObject { get; set; }
        public Vector3 targetPosition => _targetPosition;

        [SerializeField] private CameraZoomController zoomController = null;
        [SerializeField] private CameraMovementInputHandler[] inputHandlers = null;
        [SerializeField] private float moveToTileSpeed = 250;
        [SerializeField] private bool moveToTileEnabled = false;
        [SerializeField] private int moveToTileButtonIndex = 0;
        [SerializeField] private float fastSpeedMultiplier = 2f;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton fastSpeedButton = null;
        [SerializeField] private float slowSpeedMultiplier = 0.5f;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton slowSpeedButton = null;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton _lookAtHqButton = null;
        private Vector3 _targetPosition;
        private bool _cameraMovedPrevFrame = false;
        private Coroutine animationCoroutine;

        public bool cameraMoved { get; private set; }


        /// <summary>
        /// Returns false without checking any input.
        /// </summary>
        public bool ProcessMove()
        {
            return false;
        }

        /// <summary>
        /// Any of these checks can decline the click: the feature is disabled, the pointer is over
        /// UI, the button is not held, the tile is invalid, an edit mode is active, or the ray hits
        /// a building. GetMouseButton is true on every frame the button stays held, so each such
        /// frame restarts the glide toward the tile under the cursor.
        /// </summary>
        private bool MoveToClickedTile(Camera targetCamera)
        {
            if (!moveToTileEnabled)
            {
                return false;
            }

            if (Utils.IsPointerOverUI())
            {
                return false;
            }

            if (!Input.GetMouseButton(moveToTileButtonIndex))
            {
                return false;
            }

            if (!Tile.IsValid(MousePos.tileIndex))
            {
                return false;
            }

            if (EditMode.IsAnyEditModeCurrentlyActive())
            {
                return false;
            }

            RaycastHit raycastHit;
            // Only a Building component on the hit collider's own GameObject blocks the move.
            // Clicking empty ground or other objects still pans.
            if (Physics.Raycast(targetCamera.ScreenPointToRay(InputManager.pointerPosition), out raycastHit))
            {
                if (raycastHit.collider.GetComponent<Building>())
                {
                    return false;
                }
            }

            LookAt(MousePos.tileIndex, LookAtMovementType.ANIMATED, 1f);
            return true;
        }

        /// <summary>
        /// Handlers are asked in array order, and the first one that reports movement wins because
        /// of the break. Later handlers are not queried that frame, so the array order sets their
        /// priority. uiInputDisabled comes only from the winning handler.
        /// </summary>
        private bool UpdateTargetPosition(Camera targetCamera, out bool uiInputDisabled)
        {
            var result = false;
            uiInputDisabled = false;
            var speedMultiplier = GetMovementSpeedMultiplier();
            foreach (var inputHandler in inputHandlers)
            {
                var delta = Vector3.zero;
                result = inputHandler.GetMovementDelta(targetCamera, zoomController.normalizedZoom, speedMultiplier, out delta);
                if (result)
                {
                    _cameraMovedPrevFrame = true;
                    uiInputDisabled = inputHandler.lockUiInput;
                    _targetPosition += delta;
                    if (inputHandler.cursor != null && (!EditMode.IsAnyEditModeCurrentlyActive()))
                    {
                        UnityCursor.SetCursor(inputHandler.cursor, Vector2.zero, CursorMode.Auto);
                    }
                    DispatchManipulationEvent(inputHandler, delta);
                    break;
                }
            }
            // The cursor is reset only on the first frame without movement after a moving frame.
            // It is left alone while an edit mode is active, since edit modes manage the cursor
            // themselves.
            if (!result && _cameraMovedPrevFrame)
            {
                _cameraMovedPrevFrame = false;
                if (!EditMode.IsAnyEditModeCurrentlyActive())
                {
                    UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                }
            }
            // Only input-driven moves are clamped, and only on x and z. For example, with
            // World.Size 1024 an x of 1030 becomes 1024. Positions set through LookAt are not
            // clamped here.
            if (result)
            {
                _targetPosition.x = Mathf.Clamp(_targetPosition.x, 0f, (float)World.Size);
                _targetPosition.z = Mathf.Clamp(_targetPosition.z, 0f, (float)World.Size);
            }
            return result;
        }

        /// <summary>
        /// When both speed buttons are held, FastMove wins. keyboardInput is null unless the
        /// winning handler is a CameraKeyboardInputHandler.
        /// </summary>
        private void DispatchManipulationEvent(CameraMovementInputHandler inputHandler, Vector3 delta)
        {
            var keyboardInput = inputHandler as CameraKeyboardInputHandler;
            var fast = InputManager.GetButton(fastSpeedButton);
            var slow = InputManager.GetButton(slowSpeedButton);
            var manipulationType = CameraManipulationType.Move;
            if (fast)
            {
                manipulationType = CameraManipulationType.FastMove;
            } else if (slow)
            {
                manipulationType = CameraManipulationType.SlowMove;
            }

            var action = new CameraManipulatedGameAction(manipulationType, delta, keyboardInput);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(action,Player.activeActor));
        }

        /// <summary>
        /// Fast is checked first, so holding both buttons gives fastSpeedMultiplier, for example 2.
        /// </summary>
        private float GetMovementSpeedMultiplier()
        {
            if (InputManager.GetButton(fastSpeedButton))
            {
                return fastSpeedMultiplier;
            }

            if (InputManager.GetButton(slowSpeedButton))
            {
                return slowSpeedMultiplier;
            }

            return 1f;
        }

        private IEnumerator LookAtAsync(Vector3 position, float speed)
        {
            // The speed argument is applied twice, once directly and once through the
            // multiplication. With speed 1 the glide runs at 250 units/s, and with speed 2 it runs
            // at 2*250*2 = 1000 units/s. For example, 500 units at speed 1 take 2 seconds.
            speed *= moveToTileSpeed * speed * GetMovementSpeedMultiplier();
            var animationDuration = (_targetPosition - position).magnitude / speed;
            // A zero-length move skips the loop and goes straight to the final assignment.
            if (!Mathf.Approximately(animationDuration, 0f))
            {
                var startingPosition = _targetPosition;

                var t = 0f;
                while (t < 1f)
                {
                    // Smoothstep easing, 3t²-2t³. For example, t=0.5 gives 0.5 and t=0.25 gives
                    // about 0.16, so the glide starts and ends slowly.
                    var smoothTime = 3f * t * t - 2f * t * t * t;
                    _targetPosition = Vector3.Lerp(startingPosition, position, smoothTime);

                    // Unscaled time keeps the glide running while the game is paused or
                    // time-scaled. Because t can overshoot 1, the exact position is assigned after
                    // the loop.
                    t += Time.unscaledDeltaTime / animationDuration;
                    yield return null;
                }
            }
            _targetPosition = position;
            animationCoroutine = null;
        }

        /// <summary>
        /// Stopping the glide leaves _targetPosition wherever the glide had reached.
        /// </summary>
        private void CancelMoveAnimation()
        {
            if (animationCoroutine == null)
            {
                return;
            }
            StopCoroutine(animationCoroutine);
            animationCoroutine = null;
        }

        /// <summary>
        /// The early returns for the HQ button and the tile click skip UpdateTargetPosition. On
        /// those frames UIManager.disableInput keeps its previous value.
        /// </summary>
        public override void UpdateCamera(Camera targetCamera)
        {
            cameraMoved = false;

            var player = Player.activeActor as IPlayer;
            if (player != null && player.hqBuilt && InputManager.GetButtonDown(_lookAtHqButton))
            {
                LookAt(player.hq);
                cameraMoved = true;
                return;
            }

            if (MoveToClickedTile(targetCamera))
            {
                cameraMoved = true;
                return;
            }
                
            var cameraMovedInput = UpdateTargetPosition(targetCamera, out var uiInputDisabled);
            if (cameraMovedInput)
            {
                // Manual movement cancels any glide and stops following, so the player's input
                // always takes over.
                CancelMoveAnimation();
                targetObject = null;
            }
            else if (targetObject)
            {
                // While following, the target jumps to the followed transform's position on every
                // frame that has no manual input.
                LookAt(targetObject.position);
            }

            // Following counts as movement even when the followed object is standing still.
            cameraMoved = cameraMovedInput || targetObject || animationCoroutine != null;
                
            ManagerBehaviour<UIManager>.instance.disableInput = uiInputDisabled;
        }
        
        /// <summary>
        /// Returns null when nothing is followed or the followed transform has been destroyed.
        /// </summary>
        public GameObject followingObject => targetObject ? targetObject.gameObject : null;

        public void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
            LookAt(World.Pos(tile), movementType, speed);
        }

        /// <summary>
        /// IMMEDIATE writes _targetPosition directly and does not stop a running glide. That glide
        /// keeps writing _targetPosition on its later frames.
        /// </summary>
        public void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
            if (movementType == LookAtMovementType.IMMEDIATE)
            {
                _targetPosition = position;
                return;
            }
                
            // Cancelling first makes sure only one glide writes _targetPosition at a time.
            CancelMoveAnimation();
            var coroutine = StartCoroutine(LookAtAsync(position, speed));
            // A snap finishes inside StartCoroutine, so only a glide still under way is kept.
            animationCoroutine = _targetPosition != position ? coroutine : null;
        }

        public void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
        {
            LookAt(building.transform.position, movementType, speed);
        }

        /// <summary>
        /// Following starts on the next UpdateCamera that has no manual input, and it ends as soon
        /// as manual movement occurs.
        /// </summary>
        public void Follow(GameObject target)
        {
            targetObject = target.transform;
        }
        public void Shake(Vector2 intensity)
        { }
    }
}

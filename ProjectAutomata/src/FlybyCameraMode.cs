/*
 * Runs a free-flying camera that moves and turns from input, can chase a clicked vehicle, and can
 * hide nearby buildings. UpdateCamera is the per-frame entry point: it sets cursor lock, reads
 * field-of-view and depth-of-field input, moves, and then rotates and clips buildings only while
 * no vehicle is locked. Movement, rotation, vehicle chasing, savegame loading and LookAt all write
 * the shared targets _targetPosition and _targetAngles. The camera transform then eases toward
 * those targets by a fixed fraction each frame. GetRenderingSettings turns the eased 0–1 values
 * and the camera's height above water into field of view, depth of field and shadow distance.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class FlybyCameraMode : CameraMode, IInputButtonBlockHandler
    {
        #region Inspector serialized fields
        /// <summary>
        /// Turned off while the cursor is locked, so pointer raycasts into the scene stop during
        /// flight.
        /// </summary>
        [SerializeField] private PhysicsRaycaster _physicsRaycaster;
        /// <summary>
        /// Pushed into the global QualitySettings each time the mode is activated.
        /// </summary>
        [SerializeField] private ShadowProjection _shadowProjection;
        [SerializeField] private int _shadowCascades;
        /// <summary>
        /// Copied unchanged into the rendering settings every time they are requested.
        /// </summary>
        [SerializeField] private float _cameraNear = 0.1f;
        [SerializeField] private float _cameraFar = 1000f;
        [SerializeField] private InputSettings _input;
        [SerializeField] private MovementSettings _movement;
        [SerializeField] private RotationSettings _rotation;
        /// <summary>
        /// Each LerpSettings here holds a min to max output range, driven by a normalized value
        /// that input moves between 0 and 1.
        /// </summary>
        [SerializeField] private LerpSettings _fov;
        [SerializeField] private LerpSettings _depthOfFieldAperture;
        [SerializeField] private LerpSettings _depthOfFieldDistance;
        [SerializeField] private ShadowsSettings _shadows;
        /// <summary>
        /// Pitch limit in degrees on either side of horizontal; 90 allows looking straight up or
        /// down.
        /// </summary>
        [Range(0f, 90f)]
        [SerializeField] private float _verticalViewRange = 90f;
        /// <summary>
        /// A building whose base lies more than this far below the camera is not hidden by
        /// clipping.
        /// </summary>
        [SerializeField] private float _buildingHeight = 2f;

        [Header("Debug Info")]
        [SerializeField]
        private Vector3 _targetPosition;

        [SerializeField]
        private Vector3 _targetAngles;

        [SerializeField]
        private float _targetFov;

        [SerializeField]
        private float _targetDofLength;
        [SerializeField]
        private float _targetDofDistance;
        #endregion
        /// <summary>
        /// Buildings hidden by the last clipping pass, kept so they can be shown again before the
        /// next pass and on deactivation.
        /// </summary>
        private readonly HashSet<Building> _clippedBuildings = new HashSet<Building>();
        [SerializeField]
        private Vehicle _lockedVehicle;
        public bool buildingsClippingEnabled;

        #region Clamping fields
        /// <summary>
        /// Eased 0–1 values that trail their targets; GetRenderingSettings maps them onto the
        /// min–max range of the matching LerpSettings.
        /// </summary>
        private float _normalizedFov;
        private float _normalizedDofAperture;
        private float _normalizedDofDistance;
        #endregion
        #region Methods
        /// <summary>
        /// Locks and hides the cursor and disables scene raycasts, or undoes all three.
        /// </summary>
        private void SetCursorLockState(bool locked)
        {
            _physicsRaycaster.enabled = !locked;
            Cursor.visible = !locked;
            if (locked)
            {
                UnityCursor.SetCursorLockModeOverride(CursorLockMode.Locked);
            }
            else
            {
                UnityCursor.RemoveCursorModeOverride();
            }
        }

        /// <summary>
        /// Builds a velocity from camera-relative right and forward plus world up, scales it by the
        /// speed option and walk or run, and adds it to the target. For example, walkSpeed 10,
        /// forward axis 1, option 1 and run 2 give 20 units per second, or 0.4 units in a 0.02 s
        /// frame.
        /// </summary>
        private bool HandleMovement(Camera targetCamera)
        {
            float leftRightAxis = 0f;
            float backForwardAxis = 0f;
            float downUpAxis = 0f;
            bool run = false;
            bool walk = false;
            // Holding brake leaves every axis and modifier at zero, so the camera only keeps
            // easing toward its current target.
            if (!InputManager.GetButton(_input.brakeButton))
            {
                leftRightAxis = InputManager.GetAxisRaw(_input.moveRightButton, _input.moveLeftButton);
                backForwardAxis = InputManager.GetAxisRaw(_input.moveForwardButton, _input.moveBackButton);
                downUpAxis = InputManager.GetAxisRaw(_input.flyUpButton, _input.flyDownButton);
                run = InputManager.GetButton(_input.runButton);
                walk = InputManager.GetButton(_input.walkButton);
            }
            Vector3 right = targetCamera.transform.right;
            Vector3 forward = targetCamera.transform.forward;
            // World up, not camera up, so flying up or down stays vertical whatever the pitch.
            Vector3 up = Vector3.up;
            Vector3 movement = leftRightAxis * right * _movement.leftRightSpeed + backForwardAxis * forward * _movement.walkSpeed + downUpAxis * up * _movement.flySpeed;
            movement *= GameOptions.flybyMovementSpeed;
            // Walk wins over run when both are held.
            if (walk)
            {
                movement *= _movement.walkSpeedMultiplier;
            }
            else if (run)
            {
                movement *= _movement.runSpeedMultiplier;
            }
            // Unscaled time keeps flight working while game time is paused or slowed.
            _targetPosition += movement * Time.unscaledDeltaTime;
            // Drops the vertical part of forward so the ground sample lies ahead horizontally. For
            // example, forward (0, -0.6, 0.8) becomes (0, 0, 0.8), which normalizes to (0, 0, 1).
            // Looking straight down gives a zero vector, so the sample falls at the target itself.
            Vector3 sampleForward = forward - forward.y * Vector3.up;
            Vector3 lookAheadPosition = _targetPosition + _movement.lookAhead * sampleForward.normalized;
            float groundHeight = GetGroundHeight(lookAheadPosition);
            // Raises the target, never lowers it, to at least groundOffset above the ground height
            // sampled lookAhead units ahead.
            _targetPosition.y = Mathf.Max(_targetPosition.y, _movement.groundOffset + groundHeight);
            // The lerp fraction is applied per frame. With inertia 0.9, the camera covers 10% of
            // the remaining gap each frame.
            targetCamera.transform.position = Vector3.Lerp(targetCamera.transform.position, _targetPosition, 1f - _movement.inertia);
            // Snaps to the target once within 0.01 units (squared distance 0.0001), ending tiny
            // endless lerp steps.
            if ((targetCamera.transform.position - _targetPosition).sqrMagnitude < 0.0001f)
            {
                targetCamera.transform.position = _targetPosition;
            }
            // A horizontal move is reported before a vertical one. The axes are tested as a sum,
            // so opposite values such as right 1 and back -1 add to zero and report nothing.
            if (!Mathf.Approximately(leftRightAxis + backForwardAxis, 0f))
            {
                DispatchTutorialEvent(CameraManipulationType.FlybyMove);
            }
            else if (!Mathf.Approximately(downUpAxis, 0f))
            {
                DispatchTutorialEvent(CameraManipulationType.FlybyFly);
            }
            // True means movement input this frame; UpdateCamera uses it to release a vehicle
            // lock.
            return !Mathf.Approximately(leftRightAxis + backForwardAxis + downUpAxis, 0f);
        }

        /// <summary>
        /// On a valid tile, returns the higher of the road raycast height (for example a bridge
        /// deck) and the water level. Off the map it returns the water level alone.
        /// </summary>
        private float GetGroundHeight(Vector3 position)
        {
            if (Tile.IsValid(Tile.GetCoordinates(position)))
            {
                float bridgeHeight = PathHelper.RaycastHeight(position, ConnectivityNetworks.Road).y;
                WorldWater water = ManagerBehaviour<World>.instance.water;
                return Mathf.Max(bridgeHeight, water.waterLevel);
            }
            return ManagerBehaviour<World>.instance.water.waterLevel;
        }

        private void HandleRotation(Camera targetCamera)
        {
            float yawAxis = InputManager.GetAxisRaw(_input.yawAxis);
            float pitchAxis = InputManager.GetAxisRaw(_input.pitchAxis);
            // Adjust with sensitivity settings
            yawAxis *= GameOptions.flybySensitivity;
            pitchAxis *= GameOptions.flybySensitivity;
            _targetAngles.y += yawAxis * _rotation.speed * Time.unscaledDeltaTime;
            _targetAngles.x -= pitchAxis * _rotation.speed * Time.unscaledDeltaTime;
            // Only pitch is clamped; yaw can grow without bound, and LerpAngle handles the wrap.
            _targetAngles.x = Mathf.Clamp(_targetAngles.x, -_verticalViewRange, _verticalViewRange);
            float inverseIntertia = 1f - _rotation.intertia;
            Vector3 eulerAngles = targetCamera.transform.eulerAngles;
            // LerpAngle takes the short way around the circle: from 350 toward 10 it passes
            // through 0 rather than turning back 340 degrees. With intertia 0.9 it closes 10% of
            // the gap per frame.
            float pitch = Mathf.LerpAngle(eulerAngles.x, _targetAngles.x, inverseIntertia);
            float yaw = Mathf.LerpAngle(eulerAngles.y, _targetAngles.y, inverseIntertia);
            float roll = Mathf.LerpAngle(eulerAngles.z, _targetAngles.z, inverseIntertia);
            targetCamera.transform.eulerAngles = new Vector3(pitch, yaw, roll);
            // Snaps to the exact target angles once the squared difference drops below 0.01.
            if ((targetCamera.transform.eulerAngles - _targetAngles).sqrMagnitude < 0.01f)
            {
                targetCamera.transform.eulerAngles = _targetAngles;
            }
            // Summed like the movement axes, so equal and opposite yaw and pitch input reports no
            // event.
            if (!Mathf.Approximately(yawAxis + pitchAxis, 0f))
            {
                DispatchTutorialEvent(CameraManipulationType.FlybyLookAround);
            }
        }

        private void HandleFov()
        {
            HandleLerpInput(ref _normalizedFov, ref _targetFov, _input.fovAxis, _fov);
        }

        private void HandleDepthOfField()
        {
            // The aperture target is stored in _targetDofLength.
            HandleLerpInput(ref _normalizedDofAperture, ref _targetDofLength, _input.depthOfFieldAxis, _depthOfFieldAperture);
            HandleLerpInput(ref _normalizedDofDistance, ref _targetDofDistance, _input.depthOfFieldDistanceAxis, _depthOfFieldDistance);
            if (InputManager.GetButtonDown(_input.toggleDepthOfField))
            {
                GameOptions.depthOfField = !GameOptions.depthOfField;
            }
        }

        /// <summary>
        /// Moves the target by axis × rate × unscaled time, clamps it to 0–1, then eases value
        /// toward it. For example, rate 1, axis 1 and dt 0.02 raise the target by 0.02. Inertia 0.5
        /// then closes half the gap this frame.
        /// </summary>
        private void HandleLerpInput(ref float value, ref float target, InputButton axisButton, LerpSettings settings)
        {
            float rawAxis = InputManager.GetAxisRaw(axisButton);
            target += rawAxis * settings.rate * Time.unscaledDeltaTime;
            target = Mathf.Clamp01(target);
            float inverseInertia = 1f - settings.inertia;
            value = Mathf.Lerp(value, target, inverseInertia);
        }

        private void CheckLockOnVehicle(Camera targetCamera)
        {
            // Only the frame the left mouse button is released is considered.
            if (!Input.GetMouseButtonUp(0))
            {
                return;
            }
            // The ray runs from the pointer and reaches just 10 units, so only nearby vehicles can
            // be picked.
            if (!Physics.Raycast(targetCamera.ScreenPointToRay(InputManager.pointerPosition), out RaycastHit hit, 10f))
            {
                return;
            }
            Vehicle vehicle = hit.transform.GetComponent<Vehicle>();
            // Hitting anything other than a vehicle leaves the current lock unchanged.
            if (vehicle)
            {
                _lockedVehicle = vehicle;
            }
        }

        private void ChaseLockedVehicle(Camera targetCamera)
        {
            if (!_lockedVehicle)
            {
                return;
            }
            BoxCollider collider = _lockedVehicle.GetComponent<BoxCollider>();
            // Sits above the collider centre by half of (1 + collider height). For example, size.y
            // 2 gives 1.5 units up. The centre is added without the vehicle's rotation.
            Vector3 offset = collider.center + (1f + collider.size.y) * 0.5f * Vector3.up;
            targetCamera.transform.position = _lockedVehicle.transform.position + offset;
            // Keeps the targets equal to the chase pose, so when the lock drops the camera stays
            // put instead of easing back.
            _targetPosition = targetCamera.transform.position;
            targetCamera.transform.forward = _lockedVehicle.transform.forward;
            // Tilts the view 15 degrees down around the camera's own X axis after matching the
            // vehicle heading.
            targetCamera.transform.Rotate(Vector3.right, 15f, Space.Self);
            // Reads back the tilted rotation so the targets match what is shown.
            _targetAngles = targetCamera.transform.eulerAngles;
        }

        /// <summary>
        /// Shows everything hidden last pass, then collects buildings on the camera's tile and each
        /// tile offset in Tile.dir8, and hides that new set. Without the first step, buildings left
        /// behind would stay hidden.
        /// </summary>
        private void ClipBuildings(Camera camera)
        {
            // Show buildings
            SetBuildingsVisibility(_clippedBuildings, true);
            _clippedBuildings.Clear();
            int rootTileIndex = Tile.GetIndex(camera.transform.position);
            // Check center tile
            ClipBuilding(camera, rootTileIndex);
            foreach (int directionOffset in Tile.dir8)
            {
                ClipBuilding(camera, rootTileIndex + directionOffset);
            }
            // Hide buildings
            SetBuildingsVisibility(_clippedBuildings, false);
        }

        private void ClipBuilding(Camera targetCamera, int tile)
        {
            Building building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(tile);
            if (building)
            {
                // Ignore if camera is above building
                if (targetCamera.transform.position.y - building.transform.position.y > _buildingHeight)
                {
                    return;
                }
                // The HashSet ignores a building found on more than one checked tile.
                _clippedBuildings.Add(building);
            }
        }

        private void SetBuildingsVisibility(IEnumerable<Building> buildings, bool visible)
        {
            foreach (Building building in buildings)
            {
                SetBuildingVisibility(building, visible);
            }
        }

        private void SetBuildingVisibility(Building building, bool visible)
        {
            // Uses a pooled list that GetComponentsInChildren fills, and hands it back after
            // toggling each renderer.
            List<Renderer> renderers = ListPool<Renderer>.Get();
            building.GetComponentsInChildren(renderers);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = visible;
            }
            ListPool<Renderer>.Return(renderers);
        }

        private void DispatchTutorialEvent(CameraManipulationType manipulationType)
        {
            // Events go out only while a tutorial is running.
            if (!ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
            {
                return;
            }
            CameraManipulatedGameAction gameAction = new CameraManipulatedGameAction(manipulationType, Vector3.zero, false);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(gameAction, Player.activeActor));
        }
        #endregion
        #region Messages
        private void LateUpdate()
        {
            // Chasing runs only while this mode is active, even though the component updates every
            // frame.
            if (ManagerBehaviour<CameraManager>.instance.activeMode != this)
            {
                return;
            }
            if (_lockedVehicle)
            {
                ChaseLockedVehicle(ManagerBehaviour<CameraManager>.instance.targetCamera);
            }
        }

        #endregion
        #region Properties
        public override bool canSavePosition => false;
        #endregion

        #region Following
        /// <summary>
        /// Null when no vehicle is locked.
        /// </summary>
        public override GameObject followingObject => _lockedVehicle ? _lockedVehicle.gameObject : null;
        #endregion

        #region CameraMode implementation
        /// <summary>
        /// Starts from the locked camera mode's target, drops it to water level and backs it off 30
        /// units along the view direction. Field of view resets to the max end (normalized 1).
        /// Depth-of-field values snap to their stored targets so nothing eases in.
        /// </summary>
        public override void OnModeActivated(Camera targetCamera, CameraModeType lastMode)
        {
            base.OnModeActivated(targetCamera, lastMode);
            _targetAngles = targetCamera.transform.eulerAngles;
            _normalizedFov = _targetFov = 1f;
            _normalizedDofAperture = _targetDofLength;
            _normalizedDofDistance = _targetDofDistance;
            LockedCameraMode lockedCameraMode = ManagerBehaviour<CameraManager>.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
            _targetPosition = lockedCameraMode.targetPosition;
            _targetPosition.y = ManagerBehaviour<World>.instance.water.waterLevel;
            _targetPosition -= targetCamera.transform.forward * 30f;
            targetCamera.transform.position = _targetPosition;
            EditMode.StopEditModes(null);
            QualitySettings.shadowProjection = _shadowProjection;
            QualitySettings.shadowCascades = _shadowCascades;
            DispatchTutorialEvent(CameraManipulationType.ModeToggle);
            // Blocks the depth-of-field buttons while this mode is active. ShouldBlock answers
            // true only in that case.
            InputManager.instance.SetBlockHandler(this, new InputButton[]
            {
                _input.depthOfFieldAxis,
                _input.depthOfFieldDistanceAxis,
                _input.toggleDepthOfField
            });
        }

        /// <summary>
        /// Shows any clipped buildings, unlocks the cursor and removes the same three blocked
        /// buttons that activation added.
        /// </summary>
        public override void OnModeDeactivated(Camera targetCamera)
        {
            // Show buildings
            SetBuildingsVisibility(_clippedBuildings, true);
            _clippedBuildings.Clear();
            SetCursorLockState(false);
            DispatchTutorialEvent(CameraManipulationType.ModeToggle);
            InputManager.instance.RemoveBlockHandler(this, new InputButton[]
            {
                _input.depthOfFieldAxis,
                _input.depthOfFieldDistanceAxis,
                _input.toggleDepthOfField
            });
        }

        public override void UpdateCamera(Camera targetCamera, bool inputEnabled)
        {
            // Cursor lock follows the main menu even when input is disabled.
            SetCursorLockState(!MainMenu.IsShown);
            if (!inputEnabled)
            {
                return;
            }
            // The vehicle pick runs before movement, so movement input in the same frame releases
            // the new lock at once.
            CheckLockOnVehicle(targetCamera);
            HandleFov();
            HandleDepthOfField();
            if (HandleMovement(targetCamera))
            {
                _lockedVehicle = null;
            }
            if (!_lockedVehicle)
            {
                HandleRotation(targetCamera);
                if (buildingsClippingEnabled)
                {
                    ClipBuildings(targetCamera);
                }
            }
        }

        /// <summary>
        /// Stores the actual transform rather than the eased targets.
        /// </summary>
        public override SavegameCameraData GetSavegameData(Camera targetCamera)
        {
            SavegameCameraData savegameCameraData = new SavegameCameraData
            {
                position = targetCamera.transform.position,
                rotation = targetCamera.transform.rotation,
                mode = CameraModeType.FLYBY
            };
            return savegameCameraData;
        }

        /// <summary>
        /// Setting the targets equal to the loaded pose stops any easing after load.
        /// </summary>
        public override void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera)
        {
            targetCamera.transform.position = savegameCameraData.position;
            _targetPosition = savegameCameraData.position;
            targetCamera.transform.rotation = savegameCameraData.rotation;
            _targetAngles = savegameCameraData.rotation.eulerAngles;
        }

        public override void Follow(GameObject target)
        {
            // A target without a Vehicle component leaves no lock.
            _lockedVehicle = target.GetComponent<Vehicle>();
        }

        /// <summary>
        /// The shadow fraction is height above water minus heightMin, divided by the band width.
        /// For example, band 0–20 and height 10 give 0.5, so shadow distance is 35 with the 10–60
        /// defaults. Ambient occlusion radius is zeroed and the settings written back.
        /// </summary>
        public override void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings)
        {
            HBAO_Core.AOSettings ambientOcclusion = settings.hbaoAoSettings;
            ambientOcclusion.radius = 0f;
            float shadows = targetCamera.transform.position.y - ManagerBehaviour<World>.instance.water.waterLevel - _shadows.heightMin;
            shadows /= (_shadows.heightMax - _shadows.heightMin);
            float shadowsClamped = Mathf.Clamp01(shadows);
            settings.cameraNear = _cameraNear;
            settings.cameraFar = _cameraFar;
            // Because activation sets the normalized value to 1, the view starts at _fov.max.
            settings.cameraFov = Mathf.Lerp(_fov.min, _fov.max, _normalizedFov);
            settings.shadowsEnabled = true;
            settings.shadowDistance = Mathf.Lerp(_shadows.distanceMin, _shadows.distanceMax, shadowsClamped);
            settings.depthOfFieldAperture = Mathf.Lerp(_depthOfFieldAperture.min, _depthOfFieldAperture.max, _normalizedDofAperture);
            settings.depthOfFieldDistance = Mathf.Lerp(_depthOfFieldDistance.min, _depthOfFieldDistance.max, _normalizedDofDistance);
            settings.hbaoAoSettings = ambientOcclusion;
        }
        /// <summary>
        /// Returns the same object as followingObject.
        /// </summary>
        public override GameObject GetFollowedGameObject()
        {
            return _lockedVehicle?.gameObject;
        }

        public override Vector3 GetLookAtPosition()
        {
            return _targetPosition;
        }

        /// <summary>
        /// Drops any vehicle lock and flies to 30 units behind the target along the view direction,
        /// as on activation; an immediate move also places the camera there.
        /// </summary>
        public override void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
            Transform cameraTransform = ManagerBehaviour<CameraManager>.instance.targetCamera.transform;
            _lockedVehicle = null;
            _targetPosition = position - cameraTransform.forward * 30f;
            // Any other movement type leaves the camera where it is; HandleMovement then eases it
            // toward the new target on later frames.
            if (movementType == LookAtMovementType.IMMEDIATE)
            {
                cameraTransform.position = _targetPosition;
            }
        }

        public override void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
            // Converts the tile index to a world position and reuses the position overload.
            LookAt(World.Pos(tile), movementType, speed);
        }

        public override void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
            LookAt(building.transform.position, movementType, speed);
        }
        #endregion
        #region IInputButtonBlockHandler interface
        public bool ShouldBlock(InputButton button)
        {
            // The button is not checked: every registered button is blocked while this mode is
            // active.
            return ManagerBehaviour<CameraManager>.instance.activeMode == this;
        }
        #endregion

        #region Data structures
        [System.Serializable]
        public class InputSettings
        {
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton moveLeftButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton moveRightButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton moveForwardButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton moveBackButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton flyUpButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton flyDownButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton runButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton walkButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton brakeButton;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton yawAxis;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton pitchAxis;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton fovAxis;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton depthOfFieldAxis;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton depthOfFieldDistanceAxis;
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton toggleDepthOfField;
        }
        /// <summary>
        /// rate is how far per second of full axis input the normalized target moves. inertia is
        /// the share of the gap kept each frame.
        /// </summary>
        [System.Serializable]
        public class LerpSettings
        {
            public float min = 0f;
            public float max = 1f;
            public float rate = 1f;
            [Range(0f, 1f)]
            public float inertia = 0.5f;
        }
        /// <summary>
        /// walkSpeed applies to forward and back; leftRightSpeed and flySpeed cover the other two
        /// axes. The multipliers apply on top of the speed option.
        /// </summary>
        [System.Serializable]
        public class MovementSettings
        {
            public float walkSpeed = 10f;
            public float runSpeedMultiplier = 2f;
            public float walkSpeedMultiplier = 0.5f;
            public float leftRightSpeed = 8f;
            public float flySpeed = 5f;
            [Range(0f, 1f)]
            public float inertia = 0.9f;
            public float lookAhead = 1f;
            public float groundOffset = 0.5f;
        }
        [System.Serializable]
        public class RotationSettings
        {
            public float speed = 50f;
            [Range(0f, 1f)]
            public float intertia = 0.9f;
        }
        /// <summary>
        /// Camera heights above water that map shadow distance from distanceMin to distanceMax.
        /// Heights outside the band are clamped to its ends.
        /// </summary>
        [System.Serializable]
        public class ShadowsSettings
        {
            public float heightMin = 0f;
            public float heightMax = 20f;
            public float distanceMin = 10f;
            public float distanceMax = 60f;
        }
        #endregion
    }
}

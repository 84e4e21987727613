/*
 * Keeps a normalised zoom between 0 and 1, maps it through zoomCurve into the range _minZoom to
 * _maxZoom, and publishes it as the global shader float _CameraZoom. Input moves only
 * _targetNormalizedZoom, and _normalizedZoom eases toward it each frame. The normalizedZoom setter
 * jumps straight to a value. Awake caches the shader property ID before the first UpdateShader and
 * lines the target up with the serialized start value.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class CameraZoomController : CameraController, IInputButtonBlockHandler
    {
        public float normalizedZoom
        {
            get => _normalizedZoom;
            // Setting this jumps with no animation and moves the target too, so the easing does
            // not pull the value back.
            set
            {
                _normalizedZoom = value;
                _targetNormalizedZoom = _normalizedZoom;
                UpdateZoom();
                UpdateShader();
            }
        }
        public float zoom
        {
            get => _zoom;
            // Only the linear range is inverted, not zoomCurve. With the default linear curve and
            // the range 200 to 2000, setting 1100 gives 0.5 and a zoom of 1100. With a non-linear
            // curve, the stored zoom differs from the value set.
            set => normalizedZoom = Mathf.Clamp01((value - _minZoom) / (_maxZoom - _minZoom));
        }
        public float minZoom => _minZoom;
        public float maxZoom => _maxZoom;

        [SerializeField] private BuildMode[] _suppressingBuildModes = null;
        [SerializeField] private float keyboardZoomSpeedMultiplier = 0.4f;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton mouseZoomAxis = null;
        [SerializeField] private float step = 2;
        [FormerlySerializedAs("minZoom")]
        [SerializeField] private float _minZoom = 200;
        [FormerlySerializedAs("maxZoom")]
        [SerializeField] private float _maxZoom = 2000;
        [SerializeField] private AnimationCurve zoomCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        [SerializeField] private float zoomAnimationLerpFactor = 8;
        [SerializeField] private double _lerpThreshold = 0.0020000000949949026;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton zoomInButton = null;
        [GameDataObjectProperty(typeof(InputButton), null)] [SerializeField] private InputButton zoomOutButton = null;
        
        [Range(0f, 1f)]
        [SerializeField]
        private float _normalizedZoom = 0.5f;
        private float _targetNormalizedZoom;
        private float _zoom;
        private Vector3 _mousePositionWhenZoomedIn;

        /// <summary>
        /// Stores the raw value, unclamped and without the curve, and does not update the shader.
        /// For example, 2500 keeps _zoom at 2500 and sets the normalised zoom to 1.
        /// </summary>
        public void ForceZoomLevel(float zoom)
        {
            _zoom = zoom;
            _normalizedZoom = Mathf.Clamp01((zoom - _minZoom) / (_maxZoom - _minZoom));
            _targetNormalizedZoom = _normalizedZoom;
        }
        
        public override void UpdateCamera(Camera targetCamera)
        {
            if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.Zoom))
            {
                return;
            }
            
            // With mouse building rotation on, any enabled suppressing build mode takes the wheel
            // input, and zoom is skipped for that frame.
            if (GameOptions.mouseBuildingRotation) {
                foreach (var buildMode in _suppressingBuildModes){
                    if (buildMode.enabled) return;
                }
            }
            
            if (Utils.IsPointerOverUI(out var gameObject) 
                && gameObject 
                && !gameObject.GetComponentInParent<AllowZoomIfPointerOver>())
                return;
            
            if (Utils.IsInputtingTextToUI())
                return;
            
            var axisRaw = InputManager.GetAxisRaw(mouseZoomAxis);
            // Zoom-out minus zoom-in, times 0.4. Positive input therefore moves toward _maxZoom,
            // and the wheel and keys add together.
            float keyboardZoom = (InputManager.GetAxisRaw(zoomOutButton) - InputManager.GetAxisRaw(zoomInButton)) * keyboardZoomSpeedMultiplier;
            float zoomInput = axisRaw + keyboardZoom;
            if (!Mathf.Approximately(zoomInput, 0.0f))
            {
                if (zoomInput < 0.0f)
                {
                    // A new position is recorded only after the pointer has moved more than about
                    // 3.16 px, the square root of 10.
                    if ((InputManager.pointerPosition - _mousePositionWhenZoomedIn).sqrMagnitude > 10.0f)
                    {
                        _mousePositionWhenZoomedIn = InputManager.pointerPosition;
                    }
                }
                // The input is capped at ±1 and the target is clamped to 0 to 1. For example, with
                // step 2 and a zoomSpeed of 0.1, a full notch moves the target by 0.2.
                float zoomDelta = Mathf.Clamp(zoomInput, -1f, 1f) * step * GameOptions.zoomSpeed;
                _targetNormalizedZoom = Mathf.Clamp01(_targetNormalizedZoom + zoomDelta);
            }
            // This returns before the event is dispatched, so input that leaves the target
            // unchanged, such as zooming further at a limit, sends no event.
            if (Mathf.Approximately(_normalizedZoom, _targetNormalizedZoom))
            {
                _normalizedZoom = _targetNormalizedZoom;
                return;
            }
            else
            {
                // Each frame covers lerpFactor*dt of the remaining gap, about 13% at factor 8 and
                // 60 fps. The threshold snaps the last small gap so the easing ends.
                _normalizedZoom = Mathf.Lerp(_normalizedZoom, _targetNormalizedZoom, zoomAnimationLerpFactor * Time.unscaledDeltaTime);
                if (Mathf.Abs(_normalizedZoom - _targetNormalizedZoom) < _lerpThreshold)
                {
                    _normalizedZoom = _targetNormalizedZoom;
                }
                UpdateZoom();
                UpdateShader();
            }

            if (Mathf.Approximately(zoomInput, 0f))
            {
                return;
            }

            // The event carries only the direction of the zoom input, not its amount.
            var action = new CameraManipulatedGameAction(CameraManipulationType.Zoom, Mathf.Sign(zoomInput));
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(action,Player.activeActor));
            
        }
        
        /// <summary>
        /// Mathf.Lerp clamps the curve output to the range 0 to 1, so zoom never leaves the range
        /// _minZoom to _maxZoom here.
        /// </summary>
        private void UpdateZoom()
        {
            var f = zoomCurve.Evaluate(_normalizedZoom);
            _zoom = Mathf.Lerp(_minZoom, _maxZoom, f);
        }

        private int cameraZoomShaderPropertyId;

        /// <summary>
        /// Publishes the normalised zoom, not the curved distance.
        /// </summary>
        private void UpdateShader()
        {
            Shader.SetGlobalFloat(cameraZoomShaderPropertyId, normalizedZoom);
        }

        void Awake()
        {
            UpdateZoom();
            _targetNormalizedZoom = _normalizedZoom;
            cameraZoomShaderPropertyId = Shader.PropertyToID("_CameraZoom");
            UpdateShader();
        }
        
        public void RegisterInputBlockers()
        {
            InputManager.instance.SetBlockHandler(this, new[] { zoomInButton, zoomOutButton });
        }

        public void UnregisterInputBlockers()
        {
            InputManager.instance.RemoveBlockHandler(this, new[] { zoomInButton, zoomOutButton });
        }

        public bool ShouldBlock(InputButton button)
        {
            return !ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.Zoom);
        }
        
        /// <summary>
        /// In play mode, inspector edits to the normalised zoom take effect immediately without
        /// animating. The shader value is not refreshed here.
        /// </summary>
        private void OnValidate()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            _targetNormalizedZoom = _normalizedZoom;
            UpdateZoom();
        }
    }
}

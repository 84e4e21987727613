/*
 * Keeps a UI label pinned over a world object. Each LateUpdate, or a direct ForceUpdate call,
 * destroys the label when the target is gone and destroyWithTarget is set, and hides all its
 * graphics in flyby camera mode. Otherwise it projects the target to the screen, applies a
 * zoom-dependent offset, can clamp the label inside the screen with a pointing arrow, and resizes
 * it from the camera's orthographic size. Targets with an ICullObject take their position and
 * visibility from CullManager, and clicks can be forwarded to the target's click handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TrackGameObject : MonoBehaviour, IPointerClickHandler
    {
        public enum ScalingType
        {
            X,
            XY,
            XY_STRETCH
        }

        [SerializeField]
        private GameObject trackObject;
        /// <summary>
        /// Set only by SetTrackObject; a target assigned in the inspector leaves this null, so its
        /// transform position is used directly.
        /// </summary>
        private ICullObject trackCullObject;
        [FormerlySerializedAs("offset")]
        public Vector3 _offset;
        public bool forwardClick = false;

        public ScalingType scalingType;

        public bool destroyWithTarget = true;

        /// <summary>
        /// The min/max clamp pair drives sizing for each scaling type; the absolute pair caps
        /// XY_STRETCH and hides the label at or above absoluteMaxOrthographicSize.
        /// </summary>
        public float minClampOrthographicSize = 20f;
        public float maxClampOrthographicSize = 80f;

        public float absoluteMinOrthographicSize = 20f;
        public float absoluteMaxOrthographicSize = 80f;

        /// <summary>
        /// Holds the last projected target position; repositioning is skipped while it is
        /// unchanged. The offset setter resets it to zero so the next update reapplies the new
        /// offset.
        /// </summary>
        private Vector2 lastScreenPos;

        public Vector3 offset
        {
            get => _offset;
            set
            {
                _offset = value;
                lastScreenPos = Vector2.zero;
            }
        }

        public Vector2 margin = Vector2.one;

        public void OnPointerClick(PointerEventData eventData)
        {
            if(!forwardClick)
            {
                return;
            }
            // Uses a pooled list that is returned afterwards; handlers on the target and on its
            // active children all receive the event.
            var clickers = ListPool<IPointerClickHandler>.Get();

            trackObject.GetComponentsInChildren(clickers);

            foreach (var clicker in clickers)
            {
                clicker.OnPointerClick(eventData);
            }

            ListPool<IPointerClickHandler>.Return(clickers);
        }

        private Graphic[]       _graphics;
        private Camera          _camera;
        private LockedCameraMode _lockedMode;
        public bool             keepOffset, keepWithinScreen;
        public RectTransform    arrowRect;

        void Awake()
        {
            // Graphics under this label are collected once here, and all visibility toggling works
            // on this array.
            _graphics = GetComponentsInChildren<Graphic>();
            _camera = ManagerBehaviour<CameraManager>.instance.targetCamera;
            _lockedMode = ManagerBehaviour<CameraManager>.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
        }

        void LateUpdate()
        {
            ForceUpdate();
        }

        public void SetTrackObject(GameObject trackObject)
        {
            this.trackObject = trackObject;
            this.trackCullObject = this.trackObject.GetComponent<ICullObject>();
        }

        /// <summary>
        /// Forces position, scale and visibility update. Call this method if update does not work
        /// because object is disabled.
        /// </summary>
        public void ForceUpdate()
        {
            // With no target, the label either removes itself or stays inert, depending on
            // destroyWithTarget.
            if (!trackObject)
            {
                if (destroyWithTarget)
                    Destroy(gameObject);

                return;
            }

            // Hide during flyby mode
            if (ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.FLYBY)
            {
                for (int i = 0, count = _graphics.Length; i < count; ++i)
                {
                    _graphics[i].enabled = false;
                }
                return;
            }

            var rectTransform = (RectTransform)transform;

            UpdateLabelPosition(rectTransform);
            var shouldBeVisible = UpdateLabelScale(rectTransform);

            for (int i = 0, count = _graphics.Length; i < count; ++i)
            {
                _graphics[i].enabled = shouldBeVisible;
            }
        }

        private void UpdateLabelPosition(RectTransform rectTransform)
        {
            var objectPosition = trackCullObject != null ?
                            ManagerBehaviour<CullManager>.instance.GetPosition(trackCullObject) :
                            trackObject.transform.position;

            // The position updates only when the label must stay on screen, the target has no cull
            // object, or the cull manager reports it visible; otherwise the label stays where it
            // was last placed.
            if (keepWithinScreen || trackCullObject == null || ManagerBehaviour<CullManager>.instance.IsVisible(trackCullObject))
            {
                var screenPos = RectTransformUtility.WorldToScreenPoint(_camera, objectPosition);

                if (lastScreenPos != screenPos)
                {
                    // Unless keepOffset is set, the offset shrinks toward zero as normalizedZoom
                    // goes from 0 to 1: at 0.5, an offset of (0, 40) becomes (0, 20).
                    var finalOffset = keepOffset ? (Vector2)offset : Vector2.Lerp(offset, Vector3.zero, _lockedMode.normalizedZoom);
                    var finalPos = screenPos + finalOffset;

                    if (keepWithinScreen)
                    {
                        // Margins are fractions of the label's half size: with margin 1, a
                        // 200-pixel-wide label keeps its center between 100 and Screen.width -
                        // 100, so the whole label stays visible.
                        var marginX = margin.x * rectTransform.rect.width * 0.5f;
                        var marginY = margin.y * rectTransform.rect.height * 0.5f;
                        finalPos.x = Mathf.Clamp(finalPos.x, marginX, Screen.width - marginX);
                        finalPos.y = Mathf.Clamp(finalPos.y, marginY, Screen.height - marginY);

                        if (arrowRect)
                        {
                            // The arrow appears only when clamping moved the label, and turns
                            // towards the real target.
                            var show = !Mathf.Approximately(screenPos.x, finalPos.x) || !Mathf.Approximately(screenPos.y, finalPos.y);
                            arrowRect.gameObject.SetActive(show);
                            if (show)
                            {
                                // The vector from the label to the real target gives the arrow's
                                // angle, with zero rotation pointing along +x.
                                var dir = screenPos - finalPos;
                                arrowRect.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
                            }
                        }
                    }

                    // Converts the screen point into the parent's local space with no camera, as
                    // for an overlay canvas.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform.parent, finalPos, null, out var parentSpace);
                    rectTransform.anchoredPosition = parentSpace;

                    // The unclamped projection is stored, so later frames compare only the
                    // target's own screen movement.
                    lastScreenPos = screenPos;
                }
            }
        }

        private bool UpdateLabelScale(RectTransform rectTransform)
        {
            // At or above the absolute maximum orthographic size, the label is hidden and left
            // unsized.
            if (_camera.orthographicSize >= absoluteMaxOrthographicSize)
                return false;

            var newSize = rectTransform.sizeDelta;

            switch (scalingType)
            {
                // X keeps the width and sets the height to the orthographic size clamped to the
                // min/max range: size 50 with a 20–80 range gives a height of 50.
                case ScalingType.X:
                    newSize = new Vector2(rectTransform.sizeDelta.x, Mathf.Clamp(_camera.orthographicSize, minClampOrthographicSize, maxClampOrthographicSize));
                    break;
                case ScalingType.XY:
                    // XY gives a square of side minClampOrthographicSize while the size is
                    // strictly inside the range, and otherwise 50 - 2 × orthographic size: size 10
                    // gives a side of 30.
                    if (_camera.orthographicSize > minClampOrthographicSize && _camera.orthographicSize < maxClampOrthographicSize)
                        newSize = new Vector2(minClampOrthographicSize, minClampOrthographicSize);
                    else
                        newSize = new Vector2(50f - (_camera.orthographicSize * 2f), 50f - (_camera.orthographicSize * 2f));
                    break;
                case ScalingType.XY_STRETCH:
                    // XY_STRETCH interpolates across the clamp range by normalizedZoom, then
                    // clamps to the absolute range: zoom 0.5 with 20–80 gives 50.
                    var size = Mathf.Lerp(minClampOrthographicSize, maxClampOrthographicSize, _lockedMode.normalizedZoom);
                    size = Mathf.Clamp(size, absoluteMinOrthographicSize, absoluteMaxOrthographicSize);
                    newSize = new Vector2(size, size);
                    break;
            }

            // sizeDelta is written only when it changes by more than float rounding.
            if(!Mathf.Approximately((newSize - rectTransform.sizeDelta).sqrMagnitude, 0f))
                rectTransform.sizeDelta = newSize;

            return true;
        }
    }
}

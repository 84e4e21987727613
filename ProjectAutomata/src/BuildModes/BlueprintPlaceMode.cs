/*
 * Shows a blueprint as a preview group that follows the tile under the pointer, rotates on input,
 * and is placed on the map with a left click when the player can pay. StartMode builds the preview
 * group from a blueprint and blocks the two rotate inputs for the default blocker; StopMode
 * destroys the group and removes that block. Each frame _Update moves the group and refreshes and
 * validates it only when the pointer's tile changes, while the cost panel is updated every frame
 * and decides whether a click may place.
 */
using System.Collections.Generic;
using Blueprints;
using ProjectAutomata;
using UI.BlueprintsPanel;
using UnityEngine;

namespace BuildModes
{
    public class BlueprintPlaceMode : EditMode
    {
        private static BlueprintPlaceMode _instance;
        /// <summary>
        /// Last world position the preview was moved to; comparing with it keeps refresh and
        /// validation from running while the pointer stays on the same tile.
        /// </summary>
        private Vector3 _previousPos = Vector3.zero;

        public static BlueprintPlaceMode instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BlueprintPlaceMode>();
                }

                return _instance;
            }
        }

        public Material validObjectMaterial;
        public Material invalidObjectMaterial;

        private BlueprintPlacementObjectsGroup _placementObjectsGroup;

        [Space(10)] [SerializeField] [GameDataObjectProperty(typeof(InputButton))]
        private InputButton _rotateButton;

        [SerializeField] [GameDataObjectProperty(typeof(InputButton))]
        private InputButton _rotateBuildingAxis;

        [Space(10)] public GameObject rotateHint;

        [Space(10)] [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent placeAudioEvent;

        /// <summary>
        /// Holding any of these keys at the moment of placing keeps the mode open for another
        /// placement.
        /// </summary>
        [Space(10)]
        [Tooltip("If you hold one of this buttons - place mode will not be deactivated after you placed blueprint")]
        public List<KeyCode> holdButtonsToContinuePlacing = new List<KeyCode>();

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        protected override bool updateIfPointerOverUI
        {
            get { return true; }
        }

        /// <summary>
        /// Starts with whatever blueprint is selected in the blueprints panel.
        /// </summary>
        public override void StartMode()
        {
            StartMode(BlueprintsPanel.instance.selectedBlueprintEntry.blueprint);
        }

        /// <summary>
        /// A null blueprint logs an error and stops the mode right away; otherwise any old preview
        /// group is destroyed before a new one is built, so only one exists at a time.
        /// </summary>
        public void StartMode(Blueprint blueprint)
        {
            base.StartMode();

            _previousPos = Vector3.zero;

            if (blueprint == null)
            {
                Debug.LogError("Blueprint is NULL!");
                StopMode();
                return;
            }

            if (_placementObjectsGroup)
            {
                Destroy(_placementObjectsGroup.gameObject);
            }

            _placementObjectsGroup = BlueprintPlacementObjectsGroup.Create(blueprint);

            // Blocks the rotate inputs for the default blocker while placing; StopMode removes the
            // block with the same two buttons, so the two lists must stay matched.
            InputManager.instance.SetBlockHandler(InputManager.defaultBlocker,
                new[]
                {
                    _rotateButton, _rotateBuildingAxis,
                });
        }

        public override void StopMode()
        {
            if (_placementObjectsGroup)
            {
                Destroy(_placementObjectsGroup.gameObject);
            }

            rotateHint.SetActive(false);

            base.StopMode();

            BlueprintsPanel.instance.GoToMode(BlueprintPanelMode.Default);

            InputManager.instance.RemoveBlockHandler(InputManager.defaultBlocker,
                new[]
                {
                    _rotateButton, _rotateBuildingAxis
                });
        }

        /// <summary>
        /// Writes the preview into the map, then either stays open with the preview re-validated
        /// against the updated map, when a hold key is down, or stops the mode.
        /// </summary>
        private void Place()
        {
            _placementObjectsGroup.PlaceToRealLayer();

            for (int i = 0; i < holdButtonsToContinuePlacing.Count; i++)
            {
                if (Input.GetKey(holdButtonsToContinuePlacing[i]))
                {
                    _placementObjectsGroup.ValidatePlacement();
                    return;
                }
            }

            StopMode();
        }

        /// <summary>
        /// The rotate button always turns by +1; without it the sign of the axis picks the
        /// direction. Example: axis -0.7 with no button press gives -1, the button with any axis
        /// value gives +1, and an axis near 0 with no button does nothing.
        /// </summary>
        protected override void UpdateInput()
        {
            if (!_placementObjectsGroup)
            {
                return;
            }

            var rotate = InputManager.GetButtonDown(_rotateButton);

            var axisRotate = InputManager.GetAxisRaw(_rotateBuildingAxis);

            if (!rotate && Mathf.Approximately(axisRotate, 0))
            {
                return;
            }

            var direction = (int) Mathf.Sign(axisRotate);
            if (rotate)
            {
                direction = 1;
            }

            if (direction != 0)
            {
                _placementObjectsGroup.Rotate(direction);
            }
        }

        /// <summary>
        /// The pointer-over-UI case is handled here, with the preview hidden but costs still shown.
        /// </summary>
        protected override void _Update()
        {
            if (!_placementObjectsGroup)
            {
                return;
            }

            var pointerOverUI = Utils.IsPointerOverUI();

            rotateHint.SetActive(!pointerOverUI);
            // Hint follows the pointer, offset from it so it does not sit under the cursor.
            rotateHint.transform.position = InputManager.pointerPosition + new Vector3(50, 10);

            // Off the map or over UI the preview is hidden and the panel shows the full blueprint
            // cost, which is also stored on the blueprint.
            if (!Tile.IsValid(MousePos.tileX, MousePos.tileY) | pointerOverUI)
            {
                _placementObjectsGroup.gameObject.SetActive(false);
                BlueprintsPanel.instance.costPanel.ShowCostOfAllObjects(_placementObjectsGroup);
                _placementObjectsGroup.blueprint.costString =
                    BlueprintsPanel.instance.costPanel.totalCostString;
                return;
            }

            _placementObjectsGroup.gameObject.SetActive(true);

            var pos = World.Pos(MousePos.tileX, MousePos.tileY);

            // Moving, refreshing connectivity previews, adjusting heights and validating only
            // happen when the tile changes; this order puts the group in place before previews and
            // validation read its position.
            if (pos != _previousPos)
            {
                _previousPos = pos;

                _placementObjectsGroup.transform.position = pos;
                _placementObjectsGroup.RefreshConnectivityPreviews();
                _placementObjectsGroup.UpdateVisualizationsYPos();
                _placementObjectsGroup.ValidatePlacement();
            }

            // Updated every frame so playerHaveEnoughMoney, read in the next check, matches the
            // currently valid objects.
            BlueprintsPanel.instance.costPanel.ShowCostOfValidObjects(_placementObjectsGroup);

            if (Input.GetMouseButtonDown(0) && BlueprintsPanel.instance.costPanel.playerHaveEnoughMoney)
            {
                Place();
            }
        }
    }
}

/*
 * Draws one curved line from an origin building to a fixed destination or to whatever the pointer
 * hovers, and shows a distance label above it. The pointer end snaps to buildings from a supplied
 * list. The Show methods set the origin and the display flags. Update checks whether the pointer
 * is over UI, scrolls the line texture, and redraws toward the pointer only when the pointer has
 * moved. Hide resets every piece of state, while HideForcedLine clears only the forced
 * destination.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class BuildingToTargetLine : MonoBehaviour
    {
        /// <summary>
        /// Set to the last instance that ran Awake, and cleared in OnDestroy.
        /// </summary>
        public static BuildingToTargetLine instance;

        [Space(10)]
        public CurvedConnectionLine linePrefab;

        [Space(10)]
        public TextMeshProUGUI distanceTextfield;
        /// <summary>
        /// This is subtracted from the texture offset once per displayed frame, so it is a
        /// per-frame amount. For example, (0.01, 0) shifts u by -0.01 every frame.
        /// </summary>
        public Vector2 lineAnimationSpeed;

        [Header("Colors")]
        public Color defaultColor;
        public Color snappedColor;

        CurvedConnectionLine _lineInstance;
        /// <summary>
        /// Renderer.material returns the renderer's own material instance, so scrolling its offset
        /// leaves the shared asset untouched.
        /// </summary>
        Material _lineMaterial;

        private bool _isDisplayed = false;
        private bool _showingToMouse = false;

        private Building _originBuilding;

        private bool _mouseIsOverUi = false;
        /// <summary>
        /// Configured in Awake to fire every 0.1 s. Between ticks, the cached _mouseIsOverUi value
        /// is used.
        /// </summary>
        RandomAwait _mouseOverUiCheckAwait = new RandomAwait();

        /// <summary>
        /// When this is null, GetBuildingThatCanSnapTo always returns null, so the pointer never
        /// snaps.
        /// </summary>
        private List<Building> _buildingsToSnapTo;

        [HideInInspector]
        public Building buildingCurrentlySnappedTo;

        [HideInInspector]
        public string currentDistanceText;

        /// <summary>
        /// While this is set, Update keeps the line and label visible even when the pointer is over
        /// UI.
        /// </summary>
        Building _forcedDestinationBuilding = null;

        private void Awake()
        {
            distanceTextfield.enabled = false;
            instance = this;

            _mouseOverUiCheckAwait.intervalMin = 0.1f;
            _mouseOverUiCheckAwait.intervalMax = 0.1f;
            // One line instance is created here and reused for every display. OnDestroy destroys
            // it.
            _lineInstance = Instantiate(linePrefab);
            _lineInstance.Hide();
            _lineMaterial = _lineInstance.lineRenderer.material;
        }

        private void OnDestroy()
        {
            if (_lineInstance) Destroy(_lineInstance.gameObject);
            _lineInstance = null;

            // _lineInstance is already null at this point, so Hide's null-conditional call skips
            // the line and only resets state and the text field.
            if (instance)
            {
                Hide();
            }
            instance = null;
        }

        public void ForcedShowFromCurrentOriginToBuilding(Building destination)
        {
            // The previous forced destination is cleared first, so passing null simply removes the
            // forced line.
            HideForcedLine();

            if(destination == null)
            {
                return;
            }

            _forcedDestinationBuilding = destination;

            // The line is drawn only if an origin was already set by a Show method; otherwise the
            // destination is just stored.
            if (_originBuilding)
            {
                currentDistanceText = BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(_forcedDestinationBuilding, _originBuilding).ToString();
                ShowBetweenBuildings(_originBuilding, _forcedDestinationBuilding);
            }
        }

        public void HideForcedLine()
        {
            _forcedDestinationBuilding = null;
            distanceTextfield.enabled = false;
            _lineInstance.Hide();
        }

        public void ShowBetweenBuildings(Building origin, Building destination)
        {
            _originBuilding = origin;

            _isDisplayed = true;

            var destinationGameObject = destination.gameObject;
            var newPos = destinationGameObject.transform.position;

            // For a StateBuilding, the end is its connection tile nearest the origin tile, with
            // height set to tile height × levelHeight. Other buildings use their transform
            // position.
            var destinationBuilding = destinationGameObject.GetComponent<StateBuilding>();
            if(destinationBuilding != null)
            {
                var closestConnection = destinationBuilding.GetClosestConnectionTile(_originBuilding.tile);
                newPos = Tile.GetPosition(closestConnection);
                newPos.y = World.Height.GetHeightTile(closestConnection) * World.Height.levelHeight;
            }

            // The start point is the origin's output connection nearest the chosen end.
            _lineInstance.Show(GetClosestConnection(_originBuilding, newPos), newPos);
        }

        /// <summary>
        /// This only records state. Update draws the line on the next frame the pointer moves.
        /// </summary>
        public void ShowBetweenBuildingAndMouse(Building origin, List<Building> buildingsToSnapTo = null)
        {
            _buildingsToSnapTo = buildingsToSnapTo;

            _originBuilding = origin;

            _isDisplayed = true;
            _showingToMouse = true;
        }

        public void Hide()
        {
            _forcedDestinationBuilding = null;

            distanceTextfield.enabled = false;
            buildingCurrentlySnappedTo = null;
            _originBuilding = null;

            _isDisplayed = false;
            _showingToMouse = false;

            _lineInstance?.Hide();
        }

        private void Update()
        {
            if (!_isDisplayed) return;

            // Unscaled delta keeps the UI check running when the time scale is 0.
            if (_mouseOverUiCheckAwait.Tick(Time.unscaledDeltaTime))
            {
                _mouseIsOverUi = Utils.IsPointerOverUI();
            }

            // Over UI with no forced destination, the line and label are hidden and the rest of
            // the frame's work is skipped.
            if (_mouseIsOverUi && !_forcedDestinationBuilding)
            {
                distanceTextfield.enabled = false;
                _lineInstance.Hide();
                return;
            }

            if (buildingCurrentlySnappedTo || _forcedDestinationBuilding)
            {
                distanceTextfield.enabled = true;
                UpdateTextPosition();
            }

            _lineMaterial.mainTextureOffset -= lineAnimationSpeed;

            // The line is redrawn only on frames where the pointer moved, so a still pointer keeps
            // the last curve.
            if (!_mouseIsOverUi && _showingToMouse && InputManager.pointerMoved)
            {
                DrawLineFromBuildingToMouse(_originBuilding);
            }
        }

        private void DrawLineFromBuildingToMouse(Building origin)
        {
            RaycastHit info;
            // On a miss the hit info has no collider, so nothing below runs and the previous curve
            // stays.
            Physics.Raycast(CameraManager.instance.targetCamera.ScreenPointToRay(InputManager.pointerPosition), out info);

            if(info.collider)
            {
                //check if building we are currently hitting is compatible
                var foundBuilding = GetBuildingThatCanSnapTo(info.collider.gameObject);
                // In the snap case, the label text updates, the outline is recoloured only when
                // the target changes, and the line turns snappedColor.
                if (foundBuilding != null)
                {
                    //draw distance value
                    currentDistanceText = BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(foundBuilding, origin).ToString();

                    //change the color of the snapping target
                    if (buildingCurrentlySnappedTo != foundBuilding)
                    {
                        buildingCurrentlySnappedTo = foundBuilding;
                        foundBuilding.outline.SetObjectHighlightColor(snappedColor);
                    }

                    //change the color of the line
                    _lineInstance.lineRenderer.startColor = snappedColor;
                    _lineInstance.lineRenderer.endColor = snappedColor;

                    //update the curve
                    var foundBuildingPosition = info.collider.transform.position;

                    // The snapped end uses the collider's transform position, not the hit point,
                    // so the curve lands on the building's pivot.
                    _lineInstance.Show(GetClosestConnection(_originBuilding, foundBuildingPosition), foundBuildingPosition);

                    //update the text
                    distanceTextfield.enabled = true;
                    UpdateTextPosition();

                    return;
                }

                //no valid building found
                distanceTextfield.enabled = false;

                //remove outline color on previous building
                if (buildingCurrentlySnappedTo != null)
                {
                    // Leaving a snap target restores its default outline before the reference is
                    // dropped.
                    buildingCurrentlySnappedTo.outline.SetObjectHighlightColorToDefault();
                    buildingCurrentlySnappedTo = null;
                }

                //change the color of the line
                _lineInstance.lineRenderer.startColor = defaultColor;
                _lineInstance.lineRenderer.endColor = defaultColor;

                // With no snap target, the free end follows the exact raycast hit point.
                _lineInstance.Show(GetClosestConnection(_originBuilding, info.point), info.point);
            }
        }

        /// <summary>
        /// Scans only OUTPUT connections and keeps the tile with the smallest squared distance to
        /// target, which avoids square roots. The strict comparison keeps the first tile on ties.
        /// For example, squared distances 9, 4 and 4 pick the second tile. With no output
        /// connections the tile stays 0. The result is that tile's centre, with y taken from its
        /// edge height.
        /// </summary>
        public Vector3 GetClosestConnection(Building building, Vector3 target)
        {
            var minDist = float.MaxValue;
            var minDistTile = 0;

            foreach (var connection in building.connectionManager.connections)
            {
                if (connection.connectionType.HasFlag(ConnectionFlags.OUTPUT))
                {
                    var currentTile = connection.GetConnectionTile(-1,-1,Direction.Invalid);
                    var currentDist = Vector3.SqrMagnitude(Tile.GetPosition(currentTile) - target);

                    if (minDist > currentDist)
                    {
                        minDist = currentDist;
                        minDistTile = currentTile;
                    }
                }
            }

            var buildingCoordinates = Tile.GetCoordinates(minDistTile);

            var resPosition = Tile.GetPositionTileCenter(minDistTile);
            var edgeIndex = TileEdge.GetIndex(buildingCoordinates);

            resPosition.y = ManagerBehaviour<World>.instance.height.GetEdgeHeightFloat(edgeIndex);
            return resPosition;
        }

        void UpdateTextPosition()
        {
            // Projects a point 0.5 units above the curve's top vertex to screen space and moves
            // this object's own transform there.
            var textObjectPosition = RectTransformUtility.WorldToScreenPoint(CameraManager.instance.targetCamera, _lineInstance.topVerticlePos + new Vector3(0,0.5f,0f));
            transform.position = textObjectPosition;
        }

        /// <summary>
        /// Matches by GameObject identity against the collider's object, so a collider on a child
        /// object of a building does not match.
        /// </summary>
        private Building GetBuildingThatCanSnapTo(GameObject buildingGameObject)
        {
            if (_buildingsToSnapTo == null) return null;

            foreach (Building building in _buildingsToSnapTo)
            {
                if (building.gameObject == buildingGameObject)
                {
                    return building;
                }
            }

            return null;
        }
    }
}

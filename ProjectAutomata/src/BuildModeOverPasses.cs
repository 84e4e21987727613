/*
 * Builds an overpass by dragging. Pressing the left mouse button away from the UI fixes the start
 * tile. While the button is held, the end tile snaps to the start's row or column, and a path is
 * generated from the start tile to the end tile and drawn on the preview layer. Once the button is
 * up with both ends set, a build is requested, and Finish pays for the path and places it on the
 * reality layer. _startTile and _endTile use -1 for "not set", and _Update resets everything while
 * the button is not held.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeOverPasses : BuildMode
    {
        bool _pointerDown;
        int _startTile;
        int _endTile;
        List<int> _tiles = new List<int>();
        public Color errorColor = Color.red;
        TierModule _tierPreview;
        TierModule _tierReality;
        TunnelBridgeModule _tunnelBridgeModuleReality;
        TunnelBridgeModule _tunnelBridgeModulePreview;

        public ConnectivityNetwork network { get; private set; }
        public string networkName { get; private set; }
        public int tier { get; private set; }
        public bool oneWay { get; private set; }

        #region BuildMode things
        private static BuildModeOverPasses _instance;
        public static BuildModeOverPasses instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildModeOverPasses>();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Stops any running instance first, then caches the layer modules needed for preview path
        /// generation and tiers.
        /// </summary>
        public void PrepareAndStartMode(ConnectivityNetwork network, string networkName, int tier, bool oneWay)
        {
            StopModeIfRunning();
            this.network = network;
            this.networkName = networkName;
            this.tier = tier;
            this.oneWay = oneWay;
            _tierPreview = this.network.previewLayer.GetModule<TierModule>();
            _tierReality = this.network.realityLayer.GetModule<TierModule>();
            _tunnelBridgeModuleReality = this.network.realityLayer.GetModule<TunnelBridgeModule>();
            _tunnelBridgeModulePreview = this.network.previewLayer.GetModule<TunnelBridgeModule>();
            StartMode();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            ClearPreviews();
            if (network != null && network.previewLayer != null)
            {
                network.previewLayer.viz.ResetColorOverride();
            }
            // Leaves no half-finished drag behind for the next activation.
            _startTile = _endTile = -1;
        }

        protected override string billDescription => string.Empty;

        /// <summary>
        /// The cost is charged only when positive, and the preview is cleared before the path is
        /// placed on the reality layer.
        /// </summary>
        protected override void Finish()
        {
            ManagerBehaviour<AudioManager>.instance?.PrePlayConnectivityNetworkClip(network, _tiles, tier);

            double cost = GetBuildCost();
            if (cost > 0)
            {
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.money, State.instance.money, cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, World.Pos(_tiles[_tiles.Count - 1]));
            }

            ClearPreviews();
            OverpassManager.PlacePath(network.realityLayer, _tiles, tier, oneWay);
            ManagerBehaviour<AudioManager>.instance?.PlayConnectivityNetworkClip(network, _tiles, tier);
            var action = new GameActionPerformedEvent(new PathPlacedGameAction(_tiles), Player.activeActor);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(action);
        }

        /// <summary>
        /// The distance shown is the length of the coordinate difference between the snapped start
        /// and end.
        /// </summary>
        protected override void UpdateTooltipMessage(double buildCost)
        {
            Int2 startCoords = Tile.GetCoordinates(_startTile);
            Int2 endCoords = Tile.GetCoordinates(_endTile);
            string msg = string.Format(LocalizedTextTable.instance.placingPath, (startCoords - endCoords).length, Currency.ToString(buildCost), networkName);
            UpdateTooltip(msg);
        }

        protected override double GetBuildCost()
        {
            return OverpassManager.GetBuildCost(_tiles, network, tier);
        }

        /// <summary>
        /// Between drags, the endpoints, tiles, preview and tooltip are reset whenever the left
        /// button is not held.
        /// </summary>
        protected override void _Update()
        {
            base._Update();
            if (!_pointerDown)
            {
                _startTile = _endTile = -1;
                _tiles.Clear();
                ClearPreviews();
                SimpleTooltip.CloseTooltip();
            }
        }

        protected override void UpdateInput()
        {
            ClearPreviews();

            // Presses over UI do not count, so a click on a panel never starts a drag.
            _pointerDown = Input.GetMouseButton(0) && !Utils.IsPointerOverUI();
            if (_startTile == -1)
            {
                if (_pointerDown)
                {
                    _startTile = MousePos.tileIndex;
                }
            }
            else
            {
                // Off the map the end tile keeps its last valid value.
                if (Tile.IsValid(MousePos.tileIndex))
                {
                    Vector2Int startPos = Tile.GetCoordinatesVector(_startTile);
                    Vector2Int endPos = Tile.GetCoordinatesVector(MousePos.tileIndex);
                    Vector2Int diff = startPos - Tile.GetCoordinatesVector(MousePos.tileIndex);
                    // The dominant axis of the drag wins; from (10,10) with the mouse at (13,15),
                    // the difference is (-3,-5), so the end snaps to (10,15). Equal offsets keep
                    // the start's row.
                    endPos = (Mathf.Abs(diff.x) < Mathf.Abs(diff.y))
                        ? new Vector2Int(startPos.x, endPos.y)
                        : new Vector2Int(endPos.x, startPos.y);

                    _endTile = Tile.GetIndex(endPos);
                }
            }
            if (_startTile != -1 && _endTile != -1 && _pointerDown)
            {
                _tiles.Clear();
                // _tiles is filled here for cost and validation whether or not generation
                // succeeds; the pooled second list is drawn as a preview only on success.
                OverpassManager.TryGeneratePath(_tunnelBridgeModulePreview, _startTile, _endTile, _tiles);
                List<int> correctPath = ListPool<int>.Get();
                if (OverpassManager.TryGeneratePath(_tunnelBridgeModulePreview, _startTile, _endTile, correctPath))
                {
                    OverpassManager.PlacePath(network.previewLayer, correctPath, tier, oneWay);
                    if (_tierPreview != null)
                    {
                        _tierPreview.SetTierPath(correctPath, (byte)tier, null);
                    }
                }
                ListPool<int>.Return(correctPath);
            }
        }

        /// <summary>
        /// A build is requested on the frame after release while both endpoints are still set.
        /// </summary>
        protected override bool IsBuildingRequested()
        {
            return _startTile != -1 && _endTile != -1 && !_pointerDown;
        }

        void ClearPreviews()
        {
            if (network != null && network.previewLayer != null)
            {
                network.previewLayer.RemoveAllTiles();
            }
        }

        protected override void UpdatePreview(bool valid)
        {
            if (valid)
            {
                network.previewLayer.viz.ResetColorOverride();
            }
            else
            {
                network.previewLayer.viz.SetColorOverride(errorColor);
            }
        }

        /// <summary>
        /// The terrain and buildings check runs on the endpoints before the tile-list placement
        /// rules.
        /// </summary>
        protected override BuildingValidationResponse Validate(out string str)
        {
            if (!ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(_startTile, _endTile))
            {
                str = LocalizedTextTable.instance.overpassBlockedError;
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            return OverpassManager.ValidatePlacement(_tiles, network, out str);
        }
        #endregion
    }
}

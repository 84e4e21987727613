/*
 * Guides the player to build a path of one network between tiles pathFrom and pathTo. On
 * activation it finds a build route between them and keeps its tiles as the only valid ones. It
 * draws those tiles on a preview layer with the tier and one-way settings, and it places clickable
 * indicators where the route meets pieces already built. While the objective is active, placed
 * paths are trimmed to the valid tiles, and only the indicators take clicks. After each path
 * placement it checks whether vehicles can now route between the ends, rebuilding the indicators
 * if not. Completion clears the preview and the indicators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ProjectAutomata
{
    [TutorialObjectiveName("Place Path")]
    public class PlacePathTutorialObjective : TutorialObjective
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        public bool oneWay;
        public string previewLayerName = "Tutorial";
        public bool deactivateBuildModeOnCompleted;
        /// <summary>
        /// Both ends must be set on the asset. Activation logs an error and stops when no build
        /// route joins them.
        /// </summary>
        public int pathFrom = -1;
        public int pathTo = -1;
        public int tier = 1;

        /// <summary>
        /// Route tiles in the order the pathfinder returned them. The list is set only by a
        /// successful activation, and the one-way check relies on its order.
        /// </summary>
        private List<int> _validTiles;
        /// <summary>
        /// Indicator objects created for route edges. The parallel set records their tile pairs so
        /// that each pair gets at most one indicator.
        /// </summary>
        private ICollection<GameObject> _staticIndicators = new List<GameObject>();
        private ICollection<Int2> _staticIndicatorTilePair = new HashSet<Int2>();
        private ConnectivityNetwork _networkInstance;
        private ConnectivityNetworkLayer _previewLayer;

        public override bool canBeInterrupted => false;

        /// <summary>
        /// Accepts a path that touches at least one route tile. For one-way routes, the route tiles
        /// it touches must also appear in non-decreasing route order, and tiles off the route are
        /// ignored. Example: with route [10, 11, 12], path [5, 10, 12] gives indices 0 and 2 and
        /// passes, while path [12, 11] gives 2 then 1 and fails.
        /// </summary>
        public bool CanPlacePath(List<int> path)
        {
            if (!path.Any(tile => _validTiles.Contains(tile)))
                return false;

            if (oneWay)
            {
                // Starting below every index lets the first route tile always pass.
                int previousIndex = int.MinValue;
                foreach (int tile in path)
                {
                    int index = _validTiles.IndexOf(tile);
                    if (index < 0)
                        continue;
                    if (index < previousIndex)
                        return false;
                    previousIndex = index;
                }
            }

            return true;
        }

        private void InitializePathPreview()
        {
            // First throws if the network has no layer with the configured preview name.
            _previewLayer = _networkInstance.layers.First(layer => layer.name == previewLayerName);
            // Each call gets a new list from ToList, so changes the layer makes to it do not reach
            // _validTiles.
            _previewLayer.PlacePath(_validTiles.ToList(), null, null, ConnectivityNetworkLayer.PlaceOptions.NONE);

            var tierModule = _previewLayer.GetModule<TierModule>();
            // Tier and one-way settings are applied only when the preview layer has those modules.
            if (tierModule != null)
                tierModule.SetTierPath(_validTiles.ToList(), (byte) tier, null);

            if (oneWay)
                _previewLayer.GetModule<OneWayTraversabilityModule>()?.MakePathOneWay(_validTiles.ToList(), Player.activeActor);

            _previewLayer.viz.ResetColorOverride();
        }

        /// <summary>
        /// Scans consecutive route tiles for runs that start at a tile present in the network's
        /// reality layer. A run ends where the next tile is absent or not linked to it. An
        /// indicator goes on the edge before and the edge after each run, unless the run touches a
        /// route end. Example: on route t0..t4 with only t1 and t2 built and linked, the run is
        /// 1..2, and the indicators go on t0–t1 and t2–t3.
        /// </summary>
        private void UpdateStaticIndicators()
        {
            ClearStaticIndicators();

            var realityLayer = _networkInstance.realityLayer;

            int firstUnconnectedIndex = -1, lastUnconnectedIndex = -1;
            for (int tileIndex = 0; tileIndex < _validTiles.Count - 1; ++tileIndex)
            {
                int from = _validTiles[tileIndex];
                int to = _validTiles[tileIndex + 1];

                bool isFromConnected = realityLayer.At(from);
                // A run opens at the first tile found in the reality layer.
                if (isFromConnected && firstUnconnectedIndex == -1)
                    firstUnconnectedIndex = tileIndex;

                if (firstUnconnectedIndex != -1)
                {
                    bool fullyConnectedToNextTile = realityLayer.At(to) && realityLayer.IsConnected(from, to);
                    // The run closes at from when the link to the next tile is missing. On the
                    // final pair, an intact link extends the run to the last route tile.
                    if (!fullyConnectedToNextTile)
                        lastUnconnectedIndex = tileIndex;
                    else if (tileIndex + 1 == _validTiles.Count - 1 && realityLayer.IsConnected(from, to))
                        lastUnconnectedIndex = tileIndex + 1;
                }
                else if (tileIndex + 1 == _validTiles.Count - 1)
                {
                    // With no run open, a built last tile forms a one-tile run so that its entry
                    // edge gets an indicator.
                    if (realityLayer.At(to))
                    {
                        firstUnconnectedIndex = lastUnconnectedIndex = tileIndex + 1;
                    }
                }

                // Both ends known means the run is complete. Edges beyond a route end are skipped
                // because those tiles have no neighbour on the route.
                if (firstUnconnectedIndex != -1 && lastUnconnectedIndex != -1)
                {
                    // add a marker at the beginning
                    if (firstUnconnectedIndex > 0)
                        AddStaticIndicator(_validTiles[firstUnconnectedIndex - 1], _validTiles[firstUnconnectedIndex]);
                    // add a marker at the end
                    if (lastUnconnectedIndex < _validTiles.Count - 1)
                        AddStaticIndicator(_validTiles[lastUnconnectedIndex], _validTiles[lastUnconnectedIndex + 1]);

                    // reset to continue searching for unconnected tiles
                    firstUnconnectedIndex = lastUnconnectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Empties both collections so the next scan starts fresh. Until new indicators are added,
        /// CanInteractWith refuses every object.
        /// </summary>
        private void ClearStaticIndicators()
        {
            foreach (var o in _staticIndicators)
                Destroy(o);
            _staticIndicators.Clear();
            _staticIndicatorTilePair.Clear();
        }

        /// <summary>
        /// A gap between two adjacent runs is reported twice, once as one run's end and once as the
        /// next run's start, so repeated pairs are skipped. The object gets a
        /// StaticTutorialObjectiveTarget, which matches any objective. It sits midway between the
        /// two tile centres, at the average terrain height of both tiles.
        /// </summary>
        private void AddStaticIndicator(int from, int to)
        {
            Int2 tilePair = new Int2(from, to);
            if (_staticIndicatorTilePair.Contains(tilePair))
                return;

            // The number counts up with each indicator, so the third is named Tutorial Path
            // Indicator 03.
            var o = new GameObject(string.Format("Tutorial Path Indicator {0:00}", _staticIndicators.Count + 1));
            o.AddComponent<StaticTutorialObjectiveTarget>();
            Vector3 position = 0.5f * (Tile.GetPositionTileCenter(tilePair.x) + Tile.GetPositionTileCenter(tilePair.y));
            position.y = 0.5f * (World.Height.GetHeightFloatTile(tilePair.x) + World.Height.GetHeightFloatTile(tilePair.y));
            o.transform.position = position;
            _staticIndicators.Add(o);
            _staticIndicatorTilePair.Add(tilePair);
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Falls back to the network named Road when no network asset is set.
            string networkName = network != null ? network.networkName : "Road";
            _networkInstance = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
            var path = _networkInstance.buildingPathfinder.FindPath(pathFrom, pathTo);
            // With no build route, it logs the objective guid and returns, leaving _validTiles and
            // the preview unset.
            if (!path.wasFound)
            {
                Debug.LogErrorFormat("Can't find path between {0} and {1} in tutorial objective {2}.", pathFrom, pathTo, guid);
                return;
            }
            // The preview and the indicator setup both read this list, so it must be filled before
            // they run.
            _validTiles = new List<int>(path.tiles);
            InitializePathPreview();
            UpdateStaticIndicators();
        }
        
        /// <summary>
        /// Clears the preview tiles and the indicators before the base completion. Build mode is
        /// stopped only when deactivateBuildModeOnCompleted is set.
        /// </summary>
        public override void OnCompleted()
        {
            _previewLayer.RemoveAllTiles();
            if (deactivateBuildModeOnCompleted)
                EditMode.StopEditModes();

            ClearStaticIndicators();

            base.OnCompleted();
        }
    
        /// <summary>
        /// After the base filtering, removes every tile that is off the route. Walking backwards
        /// keeps the indices of unvisited entries valid during removal. Example: path [9, 10, 11]
        /// with route [10, 11, 12] becomes [10, 11].
        /// </summary>
        public override void RemoveInvalidPathTiles(IList<int> path)
        {
            base.RemoveInvalidPathTiles(path);
            for (int i = path.Count - 1; i >= 0 ; --i)
            {
                int tile = path[i];
                if (!_validTiles.Contains(tile))
                    path.RemoveAt(i);
            }
        }
        
        /// <summary>
        /// While this objective is active, only the gap indicators accept interaction.
        /// </summary>
        public override bool CanInteractWith(GameObject targetGameObject)
        {
            return _staticIndicators.Contains(targetGameObject);
        }
        
        /// <summary>
        /// Reacts only to path placement actions. It runs a vehicle route search from pathFrom to
        /// pathTo on a clone of the standard arguments with options set to NONE. If there is still
        /// no route, the indicators are rebuilt to show the remaining gaps.
        /// </summary>
        public override bool CheckCompleted(object action)
        {
            if (!(action is PathPlacedGameAction))
                return false;
            
            var args = _networkInstance.vehiclePathfinder.standardArguments.Clone();
            args.options = PathfinderOptions.NONE;
            var path = _networkInstance.vehiclePathfinder.FindPath(pathFrom, pathTo, args);
            if (!path.wasFound)
                UpdateStaticIndicators();
            return path.wasFound;
        }
    }
}

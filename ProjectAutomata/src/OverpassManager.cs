/*
 * Decides whether a straight overpass may span two tiles, turns a dragged start/end pair into the
 * four-tile path ramp, inner start, inner end, ramp, and then validates, prices and places that
 * path. TryGeneratePath builds the tile list. ValidatePlacement, GetBuildCost and PlacePath all
 * read that list, with the inner ends at tiles[1] and tiles[Count-2]. The terrain checks run
 * through the singleton instance, which caches the world's block, height and water data in Awake.
 * Awake must therefore have run before road paths are generated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class OverpassManager : ManagerBehaviour<OverpassManager>
    {
        /// <summary>
        /// When false, every non-water tile under the span must sit at the start's height, so the
        /// deck never rises above the ground.
        /// </summary>
        public bool allowViaducts;
        /// <summary>
        /// The minimum span length in tiles, counting both ends; with 3, ends two tiles apart pass
        /// and adjacent ends fail.
        /// </summary>
        public int minOverpassLength = 3;
        private WorldBlock _block;
        private WorldHeight _height;
        private WorldWater _water;

        protected override void Awake()
        {
            // Registered as the instance here: the road pathfinder's worker thread may ask for it before the main
            // thread does, and off the main thread the instance is never searched for.
            base.Awake();
            // Cached once, because the terrain checks below read them on every call.
            _block = ManagerBehaviour<World>.instance.block;
            _height = ManagerBehaviour<World>.instance.height;
            _water = ManagerBehaviour<World>.instance.water;
        }

        public bool TerrainAndBuildingsAllowsOverpass(int start, int end, out WormholeType whType)
        {
            var allowed = TerrainAndBuildingsAllowsOverpass(start, end);
            // BRIDGE when the span is allowed, otherwise NONE.
            whType = allowed ? WormholeType.BRIDGE : WormholeType.NONE;
            return allowed;
        }

        /// <summary>
        /// The checks run in order: flat ends, dry ends, same row or column, no buildings at the
        /// ends, minimum length, equal end heights, nothing blocking or running lengthwise
        /// underneath, and, without viaducts, level ground underneath. The first check that fails
        /// returns false.
        /// </summary>
        public bool TerrainAndBuildingsAllowsOverpass(int start, int end)
        {
            // don't allow on steep terrain
            if (_block.IsBlocked(start, BlockReason.NonFlat) || _block.IsBlocked(end, BlockReason.NonFlat))
                return false;

            // don't allow on water (covering more than 50% of tile)
            if (_water.IsWater(start) || _water.IsPartiallyWater(start) ||
                _water.IsWater(end) || _water.IsPartiallyWater(end))
                return false;

            // don't allow on any inbetween tiles
            Tile.GetCoordinates(start, out var u1, out var v1);
            Tile.GetCoordinates(end, out var u2, out var v2);
            // Start and end must share a row or a column, so a diagonal span is refused. The walks
            // below rely on this, since stepping in one direction from start has to reach end.
            if (u1 != u2 && v1 != v2)
                return false;

            // don't allow on buildings
            if (_block.IsBlocked(start, BlockReason.CantBuildNetwork) ||
                _block.IsBlocked(end, BlockReason.CantBuildNetwork))
                return false;

            // overpasses should only be length 3 or more (if viaducts might have heights greater than 0)
            var xDif = Mathf.Abs(u1 - u2) + 1;
            var yDif = Mathf.Abs(v1 - v2) + 1;
            // Both lengths count the end tiles, and one of them is always 1 for a straight span,
            // so only the span axis matters. Ends at u=10 and u=12 give 3 and pass with the
            // default minimum; ends at u=10 and u=11 give 2 and fail.
            if (xDif < minOverpassLength && yDif < minOverpassLength)
                return false;

            // the height of the start and end tiles must match
            if (_height.GetEdgeMaxHeight(u1, v1) != _height.GetEdgeMaxHeight(u2, v2))
                return false;

            var realityRoads = ConnectivityNetworks.Road.realityLayer;

            // if start to end is horizontal then start's connectivity canmot have a right/left connection
            // if vertical then no up/down
            var dir = Tile.GetDirectionNonAdjacent(start, end);
            // Connectivity holds one bit per direction. A road underneath with a bit along the
            // span, in either sense, runs lengthwise beneath it and blocks the overpass. Roads
            // that cross at right angles are allowed.
            var bit1 = 1 << dir; // bit for dir
            var bit2 = 1 << Tile.InvertDirection(dir); // bit for inverted dir
            // loop through tiles in between checking whether they are blocked
            var current = Tile.Move(start, dir);
            while (current != end)
            {
                // Buildings and resource nodes block every tile the span passes over, not just its
                // ends.
                if (_block.IsBlocked(current, BlockReason.Building) ||
                    _block.IsBlocked(current, BlockReason.ResourceNode))
                    return false;
                // road at in-between tile - cannot bridge over it if it goes on our way!
                if (realityRoads.At(current))
                {
                    var conn = realityRoads.GetConnectivity(current);
                    if ((conn & bit1) != 0 || (conn & bit2) != 0)
                    {
                        return false;
                    }
                }

                current = Tile.Move(current, dir);
            }

            // if we don't allow viaducts, exclusively allow viaducts if terrain height is same as overpass height
            if (!allowViaducts)
            {
                // The start tile's height is the reference. Water tiles are skipped, so the span
                // may cross water at any height.
                var height = _height.GetEdgeMaxHeight(start);
                current = Tile.Move(start, dir);
                while (current != end)
                {
                    if (!_water.IsWater(current) && !_water.IsPartiallyWater(current) &&
                        _height.GetEdgeMaxHeight(current) != height)
                        return false;
                    current = Tile.Move(current, dir);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Builds the four-tile path from the two chosen tiles, which become the ramps; the inner
        /// ends lie one step inward from each. Returns false and leaves tiles untouched when no
        /// span results. Along a row, ends at u=5 and u=9 give u=5, 6, 8, 9. Ends at u=5 and u=7
        /// both step to u=6 and fail.
        /// </summary>
        public static bool TryGeneratePath(
            TunnelBridgeModule tunnelBridgeModule,
            int startTile, int endTile, List<int> tiles)
        {
            if (startTile == -1 || endTile == -1 || startTile == endTile)
                return false;
            if (Tile.IsAdjacent(startTile, endTile))
                return false;
            // Only the network's reality layer gets the terrain check further down.
            var isRoadNetwork = tunnelBridgeModule.layer == tunnelBridgeModule.network.realityLayer;
            var dir = Tile.GetDirectionNonAdjacent(startTile, endTile);
            var actualStart = Tile.Move(startTile, (int)dir);
            var actualEnd = Tile.Move(endTile, (int)Tile.InvertDirection(dir));
            // if they're the same bridge, snap to whole bridge!
            if (tunnelBridgeModule.TryGetBridgeBySegment(startTile, out var startBridge) &&
                tunnelBridgeModule.TryGetBridgeBySegment(endTile, out var endBridge) &&
                startBridge == endBridge)
            {
                // Both chosen tiles lie on one existing bridge, so the path snaps to that bridge's
                // ends and skips the terrain check. If the bridge runs the same way as the drag,
                // its x end becomes the inner start. Otherwise the ends swap, so the path keeps
                // the drag's direction. The ramps are recomputed one step outside each end.
                dir = Tile.GetDirectionNonAdjacent(startBridge.x, startBridge.y);
                if (dir == Tile.GetDirectionNonAdjacent(startTile, endTile))
                {
                    actualStart = startBridge.x;
                    startTile = Tile.Move(actualStart, (int)Tile.InvertDirection(dir));
                    actualEnd = startBridge.y;
                    endTile = Tile.Move(actualEnd, (int)dir);
                }
                else
                {
                    actualStart = startBridge.y;
                    startTile = Tile.Move(actualStart, (int)dir);
                    actualEnd = startBridge.x;
                    endTile = Tile.Move(actualEnd, (int)Tile.InvertDirection(dir));
                }
            }
            else if (isRoadNetwork)
            {
                // New road spans are tested on their inner ends, not on the ramp tiles.
                if (!ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(actualStart, actualEnd))
                    return false;
            }

            // Snapping or the one-step shift can leave the inner ends equal or adjacent, which
            // leaves no span.
            if (actualStart == actualEnd || Tile.IsAdjacent(actualStart, actualEnd))
                return false;
            // The list is cleared only after the span is accepted.
            tiles.Clear();
            tiles.Add(startTile);
            tiles.Add(actualStart);
            tiles.Add(actualEnd);
            tiles.Add(endTile);
            return true;
        }

        /// <summary>
        /// Checks a path built by TryGeneratePath. A path that exactly matches an existing bridge
        /// of this network is valid at once. Otherwise the first failing check returns
        /// CANNOT_PLACE; most checks set str to a message, but the tutorial check leaves it empty.
        /// </summary>
        public static BuildingValidationResponse ValidatePlacement(
            List<int> tiles, ConnectivityNetwork network, out string str)
        {
            str = string.Empty;
            if (tiles == null || tiles.Count == 0)
                return BuildingValidationResponse.CANNOT_PLACE;

            var actualStart = tiles[1];
            var actualEnd = tiles[tiles.Count - 2];
            // if including a bridge, allow
            var tunnelBridgeModule = network.realityLayer.GetModule<TunnelBridgeModule>();
            // Unity's bool conversion treats a missing module as false. If the bridge at the inner
            // start exits at the inner end, the path re-covers that whole bridge.
            if (tunnelBridgeModule && tunnelBridgeModule.TryGetBridgeExit(actualStart, out var exit) &&
                exit == actualEnd)
            {
                return BuildingValidationResponse.VALID;
            }

            var startTile = tiles[0];
            var endTile = tiles[tiles.Count - 1];
            // The inner ends must be free of this layer, because the new deck starts there.
            if (network.realityLayer.At(actualStart) || network.realityLayer.At(actualEnd))
            {
                str = BuildModeConnectivityNetwork.instance.GetGenericError(startTile, endTile);
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            // Spans that cross a bridge of any network are refused, not only bridges of this one.
            foreach (var netEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                var bridge = netEntity.realityLayer.GetModule<TunnelBridgeModule>();
                if (bridge != null && bridge.IntersectsAnyBridge(actualStart, actualEnd))
                {
                    str = BuildModeConnectivityNetwork.instance.GetGenericError(startTile, endTile);
                    return BuildingValidationResponse.CANNOT_PLACE;
                }
            }

            var list = ListPool<int>.Get();
            PathHelper.GetTilesInbetweenWormhole(actualStart, actualEnd, false, list);
            for (var i = 0; i < list.Count; i++)
                if (World.Block.IsBlocked(list[i], BlockReason.Building))
                {
                    str = LocalizedTextTable.instance.cannotBuildHereError;
                    return BuildingValidationResponse.CANNOT_PLACE;
                }

            ListPool<int>.Return(list);

            if (ManagerBehaviour<TutorialManager>.instance != null)
                if (!ManagerBehaviour<TutorialManager>.instance.CanPlacePath(tiles))
                    return BuildingValidationResponse.CANNOT_PLACE;

            if (!network.realityLayer.ValidatePathPlacement(tiles, out str))
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            // check the regional restrictions!
            if (!BuildModeConnectivityNetwork.instance.CheckConnectivityNetworkRegionalRequirements(network, tiles,
                    out str))
                return BuildingValidationResponse.CANNOT_PLACE;

            return BuildingValidationResponse.VALID;
        }

        /// <summary>
        /// Without a TierModule, the layer's path cost is used as is. With one, the bridge share is
        /// split off. The rest is scaled by the tier and tech network multipliers, the bridge share
        /// by the tier and tech wormhole multipliers, and then the upgrade cost is added. Path 100
        /// with bridge 40, tier 2, network 0.5, wormhole 0.8 and upgrade 10 gives 60·2·0.5 +
        /// 40·2·0.8 + 10 = 134.
        /// </summary>
        public static double GetBuildCost(List<int> tiles, ConnectivityNetwork network, int tier)
        {
            if (tiles == null || tiles.Count == 0 || network == null)
                return 0;
            var cost = network.realityLayer.GetPathCost(tiles);
            var tierModule = network.realityLayer.GetModule<TierModule>();
            var bridge = network.realityLayer.GetModule<TunnelBridgeModule>();
            if (tierModule != null)
            {
                var wormholeCost = 0d;
                if (bridge != null)
                {
                    wormholeCost = bridge.GetPathCost(tiles);
                    cost -= wormholeCost;
                }

                cost *= tierModule.GetCostMultiplier(tier) * Player.activeActor.techTreeLogistics.
                    GetNetworkCostMultiplier(network, tier);
                if (bridge != null)
                    cost += wormholeCost * tierModule.GetCostMultiplier(tier) *
                            Player.activeActor.techTreeLogistics.GetWormholeCostMultiplier();
                cost += tierModule.GetUpgradeCost(tiles, tier);
            }

            // A negative total is returned as 0.
            cost = System.Math.Max(cost, 0d);
            return cost;
        }

        /// <summary>
        /// Places the path for the active player, then makes it one-way or two-way for the same
        /// owner.
        /// </summary>
        public static void PlacePath(ConnectivityNetworkLayer layer,
            List<int> tiles, int tier, bool oneWay)
        {
            ConnectivityUtils.PlacePath(layer, tiles, tier, false, Player.activeActor);
            if (oneWay)
                layer.MakePathOneWay(tiles, Player.activeActor);
            else
                layer.MakePathTwoWay(tiles, Player.activeActor);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectAutomata
{
    /// <summary>
    /// One-way roads. A one-way tile keeps, per traffic layer (ground, bridge, tunnel), the
    /// directions vehicles may not leave it in: the side its traffic comes from. A path made one
    /// way flows from its first tile to its last.
    /// </summary>
    public class OneWayTraversabilityModule : ConnectivityNetworkLayerModule
    {
        private const byte ONE_WAY = 1;
        private const byte SPECIAL = 2;
        private const int LAYER_COUNT = 3;

        /// <summary>
        /// Per traffic layer and tile: ONE_WAY, and SPECIAL for the tiles that show the direction.
        /// </summary>
        private byte[][] _flags;

        /// <summary>
        /// Per traffic layer and tile: the connectivity bits of the blocked directions.
        /// </summary>
        private byte[][] _directions;

        private int directionCount => network.connectivityMode == ConnectivityMode.Direct ? 4 : 8;

        /// <summary>
        /// One bit for one-way, one for a shown direction, then one bit per direction.
        /// </summary>
        public override int visualizationBits => 2 + directionCount;

        public override void Initialize(bool isLoadedFromSavegame)
        {
            _flags = new byte[LAYER_COUNT][];
            _directions = new byte[LAYER_COUNT][];
            for (int i = 0; i < LAYER_COUNT; i++)
            {
                _flags[i] = new byte[World.SizeIndex];
                _directions[i] = new byte[World.SizeIndex];
            }
        }

        #region API
        public bool IsOneWayTile(int tile)
        {
            return IsOneWayTile(tile, TunnelBridgeModule.GROUND_LAYER);
        }

        public bool IsOneWayTile(int tile, int trafficLayer)
        {
            return Tile.IsValid(tile) && (_flags[trafficLayer][tile] & ONE_WAY) != 0;
        }

        public bool IsOneWayTile(int x, int y, int trafficLayer)
        {
            return Tile.IsValid(x, y) && IsOneWayTile(Tile.GetIndex(x, y), trafficLayer);
        }

        /// <summary>
        /// The connectivity bits of the directions vehicles may not leave the tile in.
        /// </summary>
        public int GetOneWayDirection(int tile, int trafficLayer = TunnelBridgeModule.GROUND_LAYER)
        {
            return _directions[trafficLayer][tile];
        }

        public void SetOneWayDirection(int tile, byte direction, int trafficLayer = TunnelBridgeModule.GROUND_LAYER)
        {
            _flags[trafficLayer][tile] |= ONE_WAY;
            _directions[trafficLayer][tile] = direction;
            layer.UpdateTile(tile, false);
        }

        /// <summary>
        /// Traffic on the path's tiles owned by the actor (all tiles when the actor is null) flows
        /// from the first tile to the last, through its bridges and tunnels too.
        /// </summary>
        public void MakePathOneWay(List<int> path, IActor actor)
        {
            SetPathTraversability(path, actor, true);
        }

        /// <summary>
        /// Lifts the one-way rule along the path; a tile with no blocked direction left is two-way
        /// again.
        /// </summary>
        public void MakePathTwoWay(List<int> path, IActor actor)
        {
            SetPathTraversability(path, actor, false);
        }

        /// <summary>
        /// Fills result with the run of one-way tiles the tile belongs to, from one end to the
        /// other, stopping at junctions and at two-way tiles; the tile itself is always included.
        /// </summary>
        public void ProlongTileInBothDirections(int tile, List<int> result)
        {
            var seen = new HashSet<int> { tile };
            var dirs = GetDirs(layer.GetConnectivity(tile));
            var first = dirs.Count == 2 ? Walk(tile, dirs[0], seen) : new List<int>();
            var second = dirs.Count == 2 ? Walk(tile, dirs[1], seen) : new List<int>();

            second.Reverse();
            result.AddRange(second);
            result.Add(tile);
            result.AddRange(first);
        }

        /// <summary>
        /// Shows the direction on every second one-way tile of the run, starting with its first.
        /// </summary>
        public void UpdateVisualizations(List<int> tiles)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                int tile = tiles[i];
                if (i % 2 == 0 && IsOneWayTile(tile))
                {
                    _flags[TunnelBridgeModule.GROUND_LAYER][tile] |= SPECIAL;
                }
                else
                {
                    _flags[TunnelBridgeModule.GROUND_LAYER][tile] &= unchecked((byte) ~SPECIAL);
                }
                layer.UpdateTile(tile, false);
            }
        }

        /// <summary>
        /// Marks the tile to show its direction; the caller redraws it.
        /// </summary>
        public void SetSpecialVisualizationsBit(int tile)
        {
            _flags[TunnelBridgeModule.GROUND_LAYER][tile] |= SPECIAL;
        }
        #endregion

        #region overrides
        public override bool IsTraversable(int fromX, int fromY, int toX, int toY)
        {
            return IsTraversable(Tile.GetIndex(fromX, fromY), Tile.GetIndex(toX, toY));
        }

        public override bool Validate(int from, int to)
        {
            return IsTraversable(from, to);
        }

        public override bool ValidateNonAdjacentPathSegment(int tile1, int tile2)
        {
            return IsTraversable(tile1, tile2);
        }

        public override int OnVehiclePathfinderGetCost(int from, int to, int currentCost)
        {
            return currentCost == int.MaxValue || IsTraversable(from, to) ? currentCost : int.MaxValue;
        }

        /// <summary>
        /// For each base state, registers the same prefab for its one-way variant and for the
        /// variants that show one of its connected directions.
        /// </summary>
        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            int offset = visualizationStateOffsets[(int) VisualizationOffsetType.MAIN];
            ulong dirMask = (1UL << directionCount) - 1;
            foreach (ulong state in viz.GetMainVisualizationStates().ToArray())
            {
                var prefab = viz.GetVisualizationPrefab(state);
                ulong oneWayState = state | (1UL << offset);
                if (!viz.HasVisualization(oneWayState))
                {
                    viz.RegisterVisualizationPrefab(oneWayState, prefab);
                }

                for (int dir = 0; dir < directionCount; dir++)
                {
                    if ((state & dirMask & (1UL << dir)) == 0)
                    {
                        continue;
                    }
                    ulong shownState = oneWayState | (1UL << (offset + 1)) | (1UL << (offset + 2 + dir));
                    if (!viz.HasVisualization(shownState))
                    {
                        viz.RegisterVisualizationPrefab(shownState, prefab);
                    }
                }
            }
        }

        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            if (!IsOneWayTile(tile))
            {
                return value;
            }

            int offset = visualizationStateOffsets[(int) VisualizationOffsetType.MAIN];
            ulong result = value | (1UL << offset);
            int flow = GetFlowDirection(tile);
            if ((_flags[TunnelBridgeModule.GROUND_LAYER][tile] & SPECIAL) != 0 && flow >= 0)
            {
                ulong shown = result | (1UL << (offset + 1)) | (1UL << (offset + 2 + flow));
                if (layer.viz.HasVisualization(shown))
                {
                    result = shown;
                }
            }

            // A state without a prefab would leave the tile undrawn, so it keeps its plain look.
            return layer.viz.HasVisualization(result) ? result : value;
        }

        public override void OnPostRemove(int tile, byte prevConnectivity)
        {
            _flags[TunnelBridgeModule.GROUND_LAYER][tile] = 0;
            _directions[TunnelBridgeModule.GROUND_LAYER][tile] = 0;
        }

        public override void Clear()
        {
            for (int i = 0; i < LAYER_COUNT; i++)
            {
                System.Array.Clear(_flags[i], 0, _flags[i].Length);
                System.Array.Clear(_directions[i], 0, _directions[i].Length);
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            for (int i = 0; i < LAYER_COUNT; i++)
            {
                Serializer.Serialize(writer, _flags[i]);
                Serializer.Serialize(writer, _directions[i]);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            for (int i = 0; i < LAYER_COUNT; i++)
            {
                _flags[i] = (byte[]) Serializer.Deserialize(reader);
                _directions[i] = (byte[]) Serializer.Deserialize(reader);
            }
        }
        #endregion

        /// <summary>
        /// Moving from a one-way ground tile in one of its blocked directions is not allowed;
        /// for a bridge or tunnel, the direction towards its other end counts.
        /// </summary>
        private bool IsTraversable(int from, int to)
        {
            if (!IsOneWayTile(from))
            {
                return true;
            }
            return (_directions[TunnelBridgeModule.GROUND_LAYER][from] & (1 << Tile.GetDirection(from, to))) == 0;
        }

        /// <summary>
        /// The single connected direction traffic leaves the tile in, or -1.
        /// </summary>
        private int GetFlowDirection(int tile)
        {
            var blocked = GetDirs(_directions[TunnelBridgeModule.GROUND_LAYER][tile]);
            if (blocked.Count != 1)
            {
                return -1;
            }
            int flow = Tile.InvertDirection(blocked[0]);
            return (layer.GetConnectivity(tile) & (1 << flow)) != 0 ? flow : -1;
        }

        private List<byte> GetDirs(int connectivity)
        {
            var dirs = new List<byte>();
            for (byte dir = 0; dir < directionCount; dir++)
            {
                if ((connectivity & (1 << dir)) != 0)
                {
                    dirs.Add(dir);
                }
            }
            return dirs;
        }

        /// <summary>
        /// Follows one-way tiles from the tile in a direction, along each tile's one other
        /// connection.
        /// </summary>
        private List<int> Walk(int tile, byte dir, HashSet<int> seen)
        {
            var tiles = new List<int>();
            int previous = tile;
            int current = Tile.Move(tile, dir);
            while (Tile.IsValid(current) && IsOneWayTile(current) && layer.IsConnected(previous, current) && seen.Add(current))
            {
                tiles.Add(current);
                var next = GetDirs(layer.GetConnectivity(current));
                next.Remove(Tile.GetDirection(current, previous));
                if (next.Count != 1)
                {
                    break;
                }
                previous = current;
                current = Tile.Move(current, next[0]);
            }
            return tiles;
        }

        private void SetPathTraversability(List<int> path, IActor actor, bool oneWay)
        {
            var tunnelBridgeModule = layer.GetModule<TunnelBridgeModule>();
            var tiles = new List<int>();
            var trafficLayers = new List<byte>();
            for (int i = 0; i < path.Count; i++)
            {
                tiles.Add(path[i]);
                trafficLayers.Add(TunnelBridgeModule.GROUND_LAYER);
                if (i < path.Count - 1 && !Tile.IsAdjacent(path[i], path[i + 1]))
                {
                    byte spanLayer = tunnelBridgeModule && tunnelBridgeModule.HasTunnelEntrance(path[i])
                        ? TunnelBridgeModule.TUNNEL_LAYER
                        : TunnelBridgeModule.BRIDGE_LAYER;
                    var between = PathHelper.GetTilesInbetweenWormhole(path[i], path[i + 1]);
                    foreach (int tile in between)
                    {
                        tiles.Add(tile);
                        trafficLayers.Add(spanLayer);
                    }
                    ListPool<int>.Return(between);
                }
            }

            // Bridge and tunnel tiles follow the ownership of the ground tile before them.
            bool allowed = false;
            var groundTiles = new List<int>();
            for (int i = 0; i < tiles.Count; i++)
            {
                int tile = tiles[i];
                int trafficLayer = trafficLayers[i];
                if (trafficLayer == TunnelBridgeModule.GROUND_LAYER)
                {
                    allowed = actor == null || layer.GetOwner(tile) == actor;
                }
                if (!allowed)
                {
                    continue;
                }

                int blocked = _directions[trafficLayer][tile];
                if (i > 0)
                {
                    blocked &= ~(1 << Tile.GetDirection(tile, tiles[i - 1]));
                }
                if (i < tiles.Count - 1)
                {
                    blocked &= ~(1 << Tile.GetDirection(tile, tiles[i + 1]));
                }
                if (oneWay && i > 0)
                {
                    blocked |= 1 << Tile.GetDirection(tile, tiles[i - 1]);
                }

                _directions[trafficLayer][tile] = (byte) blocked;
                if (oneWay)
                {
                    _flags[trafficLayer][tile] |= ONE_WAY;
                }
                else if (blocked == 0)
                {
                    _flags[trafficLayer][tile] = 0;
                }

                if (trafficLayer == TunnelBridgeModule.GROUND_LAYER)
                {
                    groundTiles.Add(tile);
                }
                else
                {
                    layer.UpdateTile(tile, false);
                }
            }

            UpdateVisualizations(groundTiles);
        }
    }
}

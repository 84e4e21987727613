using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Bridges and tunnels of a network layer. Two neighbours of a placed path that are not
    /// adjacent are joined by a tunnel where the WormholeManager found one between them, and by a
    /// bridge otherwise (over water, or an overpass). Vehicles jump from one end to the other, the
    /// tiles of a bridge count as part of the layer, and tunnel tiles stay free above ground.
    /// </summary>
    public class TunnelBridgeModule : ConnectivityNetworkLayerModule
    {
        /// <summary>
        /// Traffic layers of a tile: the ground, a bridge above it and a tunnel below it.
        /// </summary>
        public const byte GROUND_LAYER = 0;
        public const byte BRIDGE_LAYER = 1;
        public const byte TUNNEL_LAYER = 2;

        private const ulong RAMP = 1;
        private const ulong SEGMENT = 2;
        private const ulong TUNNEL_ENTRANCE = 3;

        [Header("Costs")]
        public double bridgeBaseCost;
        public double tunnelBaseCost;
        public double bridgeTileCost;
        public double tunnelTileCost;
        public float bridgePathfinderCostMultiplier = 1f;
        public float tunnelPathfinderCostMultiplier = 1f;

        /// <summary>
        /// Set on the tiles a tunnel runs under.
        /// </summary>
        public BlockReason undergroundBlock;

        [Header("Visualization")]
        public ConnectivityNetworkVisualizationList ramps;
        public ConnectivityNetworkVisualizationList segments;
        public ConnectivityNetworkVisualizationList tunnelEntrancesRightHanded;

        private struct Wormhole
        {
            public int entrance;
            public int exit;
            public WormholeType type;
            public int owner;
        }

        private readonly List<Wormhole> _wormholes = new List<Wormhole>();

        /// <summary>
        /// Both ends of every bridge and tunnel.
        /// </summary>
        private readonly Dictionary<int, Wormhole> _ends = new Dictionary<int, Wormhole>();

        /// <summary>
        /// Every tile of a bridge, its ramps included.
        /// </summary>
        private readonly Dictionary<int, Wormhole> _bridgeTiles = new Dictionary<int, Wormhole>();

        /// <summary>
        /// Every tile of a tunnel, its entrances included.
        /// </summary>
        private readonly Dictionary<int, Wormhole> _tunnelTiles = new Dictionary<int, Wormhole>();

        /// <summary>
        /// Runs before the other modules, so their cost and traversability rules apply to the
        /// jump costs set here.
        /// </summary>
        public override int callOrder => -100;

        /// <summary>
        /// Two bits for the kind of piece (ramp, segment, tunnel entrance), two for its direction.
        /// </summary>
        public override int additionalVisualizationBits => 4;

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        #region queries
        public bool HasBridgeEntrance(int tile)
        {
            return _ends.TryGetValue(tile, out var wormhole) && wormhole.type == WormholeType.BRIDGE;
        }

        public bool HasTunnelEntrance(int tile)
        {
            return _ends.TryGetValue(tile, out var wormhole) && wormhole.type == WormholeType.TUNNEL;
        }

        public bool HasBridgeOrTunnelEntrance(int tile)
        {
            return _ends.ContainsKey(tile);
        }

        /// <summary>
        /// True on every tile of a tunnel, its entrances included.
        /// </summary>
        public bool HasTunnel(int tile)
        {
            return _tunnelTiles.ContainsKey(tile);
        }

        public bool TryGetBridgeExit(int tile, out int exit)
        {
            exit = -1;
            if (!_ends.TryGetValue(tile, out var wormhole) || wormhole.type != WormholeType.BRIDGE)
            {
                return false;
            }
            exit = OtherEnd(wormhole, tile);
            return true;
        }

        public bool TryGetBridgeOrTunnelExit(int tile, out int exit)
        {
            exit = -1;
            if (!_ends.TryGetValue(tile, out var wormhole))
            {
                return false;
            }
            exit = OtherEnd(wormhole, tile);
            return true;
        }

        /// <summary>
        /// The two ramps of the bridge the tile belongs to, in the order the bridge was placed.
        /// </summary>
        public bool TryGetBridgeBySegment(int tile, out Int2 rampTiles)
        {
            rampTiles = default(Int2);
            if (!_bridgeTiles.TryGetValue(tile, out var wormhole))
            {
                return false;
            }
            rampTiles = new Int2(wormhole.entrance, wormhole.exit);
            return true;
        }

        /// <summary>
        /// Whether the straight span from start to end, both included, touches a tile of any bridge.
        /// </summary>
        public bool IntersectsAnyBridge(int start, int end)
        {
            var tiles = PathHelper.GetTilesInbetweenWormhole(start, end, true);
            bool intersects = false;
            foreach (int tile in tiles)
            {
                if (_bridgeTiles.ContainsKey(tile))
                {
                    intersects = true;
                    break;
                }
            }
            ListPool<int>.Return(tiles);
            return intersects;
        }

        /// <summary>
        /// The connectivity of a bridge passing over the tile, in both directions of its axis;
        /// 0 on the ramps and on tiles no bridge passes over.
        /// </summary>
        public byte GetBridgeDirectionAtTile(int tile)
        {
            if (!_bridgeTiles.TryGetValue(tile, out var wormhole) || _ends.ContainsKey(tile))
            {
                return 0;
            }
            byte dir = Tile.GetDirectionNonAdjacent(wormhole.entrance, wormhole.exit);
            return (byte) ((1 << dir) | (1 << Tile.InvertDirection(dir)));
        }

        /// <summary>
        /// The building cost of a bridge or tunnel: its base cost plus the tile cost for each tile
        /// of its length.
        /// </summary>
        public double CalculateWormholeCost(int entrance, int exit, WormholeType type)
        {
            double length = Tile.DistanceStraight(entrance, exit);
            return type == WormholeType.TUNNEL
                ? tunnelBaseCost + tunnelTileCost * length
                : bridgeBaseCost + bridgeTileCost * length;
        }
        #endregion

        #region overrides
        /// <summary>
        /// The cost of the bridges and tunnels the path would add; ones that already stand are
        /// free.
        /// </summary>
        public override double GetPathCost(List<int> path)
        {
            double cost = 0;
            for (int i = 0; i < path.Count - 1; i++)
            {
                int from = path[i];
                int to = path[i + 1];
                if (Tile.IsAdjacent(from, to) || IsWormhole(from, to))
                {
                    continue;
                }
                cost += CalculateWormholeCost(from, to, GetWormholeType(from, to));
            }
            return cost;
        }

        public override void OnPostPlacePath(ref List<int> path, ref byte[] connectivity, IActor owner = null)
        {
            for (int i = 0; i < path.Count - 1; i++)
            {
                int from = path[i];
                int to = path[i + 1];
                if (!Tile.IsAdjacent(from, to) && !IsWormhole(from, to))
                {
                    AddWormhole(from, to, GetWormholeType(from, to), owner);
                }
            }
        }

        /// <summary>
        /// Removing either end or a tile of a bridge removes the whole bridge or tunnel, but
        /// removing a road that runs below a bridge leaves the bridge; the removed tile itself is
        /// redrawn by the layer.
        /// </summary>
        public override void OnPreRemove(int tile)
        {
            Wormhole wormhole;
            if (_ends.TryGetValue(tile, out wormhole) || (_bridgeTiles.TryGetValue(tile, out wormhole) && !layer.At(tile, true)))
            {
                RemoveWormhole(wormhole, tile);
            }
        }

        public override bool Get(int index)
        {
            return _bridgeTiles.ContainsKey(index);
        }

        public override int GetOwner(int tile)
        {
            return _bridgeTiles.TryGetValue(tile, out var wormhole) ? wormhole.owner : -1;
        }

        public override void Clear()
        {
            var tiles = new List<int>(_bridgeTiles.Keys);
            tiles.AddRange(_tunnelTiles.Keys);
            foreach (var wormhole in _wormholes)
            {
                SetUndergroundBlock(wormhole, false);
            }
            _wormholes.Clear();
            _ends.Clear();
            _bridgeTiles.Clear();
            _tunnelTiles.Clear();
            foreach (int tile in tiles)
            {
                layer.UpdateTile(tile, false);
            }
        }

        public override bool ValidateNonAdjacentPathSegment(int tile1, int tile2)
        {
            return IsWormhole(tile1, tile2);
        }

        public override void OnVehiclePathfinderGetAdditionalConnections(int tile, List<int> lst)
        {
            if (_ends.TryGetValue(tile, out var wormhole))
            {
                lst.Add(OtherEnd(wormhole, tile));
            }
        }

        public override int OnVehiclePathfinderGetCost(int from, int to, int currentCost)
        {
            return IsWormhole(from, to) ? GetPathfinderCost(from, to, _ends[from].type) : currentCost;
        }

        /// <summary>
        /// Standing bridges and tunnels and the ones the WormholeManager found can be built along.
        /// </summary>
        public override void OnBuildPathfinderGetAdditionalConnections(int tile, List<int> lst)
        {
            if (_ends.TryGetValue(tile, out var wormhole))
            {
                lst.Add(OtherEnd(wormhole, tile));
            }
            else if (WormholeManager.instance && WormholeManager.instance.TryGetWormholeAtLocation(tile, out _, out int exit))
            {
                lst.Add(exit);
            }
        }

        public override int OnBuildPathfinderGetCost(int from, int to, int currentCost)
        {
            if (currentCost == int.MaxValue || Tile.IsAdjacent(from, to))
            {
                return currentCost;
            }
            return GetPathfinderCost(from, to, GetWormholeType(from, to));
        }

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            RegisterPieces(viz, RAMP, ramps);
            RegisterPieces(viz, SEGMENT, segments);
            RegisterPieces(viz, TUNNEL_ENTRANCE, tunnelEntrancesRightHanded);
        }

        /// <summary>
        /// Adds the ramp, bridge segment or tunnel entrance of the tile as its additional
        /// visualization, facing along the bridge or tunnel.
        /// </summary>
        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            ulong piece;
            byte dir;
            if (_ends.TryGetValue(tile, out var wormhole))
            {
                piece = wormhole.type == WormholeType.TUNNEL ? TUNNEL_ENTRANCE : RAMP;
                dir = Tile.GetDirectionNonAdjacent(tile, OtherEnd(wormhole, tile));
            }
            else if (_bridgeTiles.TryGetValue(tile, out wormhole))
            {
                piece = SEGMENT;
                dir = Tile.GetDirectionNonAdjacent(wormhole.entrance, wormhole.exit);
            }
            else
            {
                return value;
            }

            ulong state = GetPieceState(piece, dir);
            if (layer.viz.HasAdditionalVisualization(state))
            {
                additional |= state;
            }
            return value;
        }

        /// <summary>
        /// Per bridge or tunnel: both ends, the type and the owner id.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(_wormholes.Count);
            foreach (var wormhole in _wormholes)
            {
                writer.Write(wormhole.entrance);
                writer.Write(wormhole.exit);
                writer.Write((int) wormhole.type);
                writer.Write(wormhole.owner);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            _wormholes.Clear();
            _ends.Clear();
            _bridgeTiles.Clear();
            _tunnelTiles.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Register(new Wormhole
                {
                    entrance = reader.ReadInt32(),
                    exit = reader.ReadInt32(),
                    type = (WormholeType) reader.ReadInt32(),
                    owner = reader.ReadInt32()
                });
            }
        }
        #endregion

        private static int OtherEnd(Wormhole wormhole, int tile)
        {
            return tile == wormhole.entrance ? wormhole.exit : wormhole.entrance;
        }

        private bool IsWormhole(int from, int to)
        {
            return _ends.TryGetValue(from, out var wormhole) && OtherEnd(wormhole, from) == to;
        }

        /// <summary>
        /// The type of a standing bridge or tunnel between the tiles, else a tunnel where the
        /// WormholeManager found one, else a bridge.
        /// </summary>
        private WormholeType GetWormholeType(int from, int to)
        {
            if (IsWormhole(from, to))
            {
                return _ends[from].type;
            }
            if (WormholeManager.instance && WormholeManager.instance.TryGetWormholeAtLocation(from, out var type, out int exit) && exit == to)
            {
                return type;
            }
            return WormholeType.BRIDGE;
        }

        /// <summary>
        /// Ten per tile of length, like a step between adjacent tiles, times the multiplier of the
        /// type.
        /// </summary>
        private int GetPathfinderCost(int from, int to, WormholeType type)
        {
            float multiplier = type == WormholeType.TUNNEL ? tunnelPathfinderCostMultiplier : bridgePathfinderCostMultiplier;
            return Mathf.Max(1, Mathf.RoundToInt(10f * Tile.DistanceStraight(from, to) * multiplier));
        }

        private void AddWormhole(int entrance, int exit, WormholeType type, IActor owner)
        {
            // A new span replaces whatever bridge or tunnel used either of its ends.
            if (_ends.TryGetValue(entrance, out var old))
            {
                RemoveWormhole(old, -1);
            }
            if (_ends.TryGetValue(exit, out old))
            {
                RemoveWormhole(old, -1);
            }

            var wormhole = new Wormhole { entrance = entrance, exit = exit, type = type, owner = owner?.id ?? -1 };
            Register(wormhole);
            UpdateTiles(wormhole, -1);
        }

        private void Register(Wormhole wormhole)
        {
            _wormholes.Add(wormhole);
            _ends[wormhole.entrance] = wormhole;
            _ends[wormhole.exit] = wormhole;
            var tiles = PathHelper.GetTilesInbetweenWormhole(wormhole.entrance, wormhole.exit, true);
            var lookup = wormhole.type == WormholeType.TUNNEL ? _tunnelTiles : _bridgeTiles;
            foreach (int tile in tiles)
            {
                lookup[tile] = wormhole;
            }
            ListPool<int>.Return(tiles);
            SetUndergroundBlock(wormhole, true);
        }

        private void RemoveWormhole(Wormhole wormhole, int skipTile)
        {
            _wormholes.RemoveAll(w => w.entrance == wormhole.entrance && w.exit == wormhole.exit);
            _ends.Remove(wormhole.entrance);
            _ends.Remove(wormhole.exit);
            var tiles = PathHelper.GetTilesInbetweenWormhole(wormhole.entrance, wormhole.exit, true);
            var lookup = wormhole.type == WormholeType.TUNNEL ? _tunnelTiles : _bridgeTiles;
            foreach (int tile in tiles)
            {
                lookup.Remove(tile);
            }
            ListPool<int>.Return(tiles);
            SetUndergroundBlock(wormhole, false);
            UpdateTiles(wormhole, skipTile);
        }

        /// <summary>
        /// The tiles between a tunnel's entrances get undergroundBlock.
        /// </summary>
        private void SetUndergroundBlock(Wormhole wormhole, bool set)
        {
            if (wormhole.type != WormholeType.TUNNEL || undergroundBlock == BlockReason.None)
            {
                return;
            }
            var tiles = PathHelper.GetTilesInbetweenWormhole(wormhole.entrance, wormhole.exit);
            var blocked = World.Block.blocked;
            foreach (int tile in tiles)
            {
                if (set)
                {
                    blocked[tile] |= undergroundBlock;
                }
                else
                {
                    blocked[tile] &= ~undergroundBlock;
                }
            }
            ListPool<int>.Return(tiles);
        }

        /// <summary>
        /// Redraws the tiles of the span and refreshes their pathfinder nodes.
        /// </summary>
        private void UpdateTiles(Wormhole wormhole, int skipTile)
        {
            var tiles = PathHelper.GetTilesInbetweenWormhole(wormhole.entrance, wormhole.exit, true);
            foreach (int tile in tiles)
            {
                if (tile != skipTile)
                {
                    layer.UpdateTile(tile, false);
                }
            }
            ListPool<int>.Return(tiles);
        }

        private ulong GetPieceState(ulong piece, byte dir)
        {
            return (piece | ((ulong) (dir & 0b11) << 2)) << visualizationStateOffsets[(int) VisualizationOffsetType.ADDITIONAL];
        }

        /// <summary>
        /// One prefab per direction; a shorter list repeats, so two entries serve the two axes.
        /// </summary>
        private void RegisterPieces(ConnectivityNetworkLayerVisualizations viz, ulong piece, ConnectivityNetworkVisualizationList list)
        {
            if (!list)
            {
                return;
            }
            var prefabs = list.GetVisualizations();
            for (byte dir = 0; dir < 4 && prefabs.Count > 0; dir++)
            {
                var prefab = prefabs[dir % prefabs.Count];
                if (prefab)
                {
                    viz.RegisterAdditionalVisualizationPrefab(GetPieceState(piece, dir), prefab);
                }
            }
            ListPool<GameObject>.Return(prefabs);
        }
    }
}

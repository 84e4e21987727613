/*
 * Detects and stores wormholes, which are pairs of tiles joined in a straight line. Bridges run
 * across water from one partially flooded slope to an opposite one, and tunnels run between
 * opposite slopes at the same height. Each pair is kept under its type in the savegame-serialized
 * wormholes map; bridges and tunnels cache the two inner maps, and whLookup holds every entry tile
 * for quick checks. Tile updates carrying the wormhole mask are queued and handled in Update,
 * which removes any wormhole whose span covers an updated tile and rescans the affected tiles for
 * new ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 10)]
    public class WormholeManager : WorldComponent, IWorldReadyListener
    {
        /// <summary>
        /// Compares types with == and hashes each type by its integer value.
        /// </summary>
        [System.Serializable]
        class WormholeTypeEqualityComparer : IEqualityComparer<WormholeType>
        {
            public bool Equals(WormholeType whType1, WormholeType whType2)
            {
                return whType1 == whType2;
            }

            public int GetHashCode(WormholeType whType)
            {
                return (int) whType;
            }
        }
        
        public WormholeType debugType = WormholeType.NONE;

        public static WormholeManager _instance;
        
        /// <summary>
        /// Lazy lookup of the scene instance. While no instance is found, FindObjectOfType runs at
        /// most every other frame: a failed search at frame 100 is skipped at frame 101 and retried
        /// at frame 102.
        /// </summary>
        public static WormholeManager instance
        {
            get
            {
                if(_instance == null)
                {
                    if(lastSearchCheckFrameCount < Time.frameCount - 1)
                        _instance = FindObjectOfType<WormholeManager>();
                    lastSearchCheckFrameCount = Time.frameCount;
                }
                return _instance;
            }
        }
        
        private static int lastSearchCheckFrameCount = int.MinValue;

        private HashSet<int> updatedTiles = new HashSet<int>();

        private HashSet<int> whLookup = new HashSet<int>();

        /// <summary>
        /// Blocking reasons that cause WormholeValid to reject a candidate when the tile beyond
        /// either end has one of them.
        /// </summary>
        [EnumFlags(typeof(BlockReason))]
        public BlockReason blockCheckMask;

        /// <summary>
        /// ScanTile accepts a bridge only when its search took at least minBridgeSegmentCount + 1
        /// steps, so a value of 3 needs 4 steps.
        /// </summary>
        public int minBridgeSegmentCount;

        [SavegameSerialized]
        public Dictionary<WormholeType, Dictionary<int, int>> wormholes;

        private Dictionary<int, int> tunnels;
        private Dictionary<int, int> bridges;

        public void OnDrawGizmos()
        {
            if (debugType == WormholeType.NONE)
                return;

            Dictionary<int, int> val = null;
            if (wormholes.TryGetValue(debugType, out val))
            {
                foreach (var kvPair in val)
                {
                    var from = kvPair.Key;
                    var to = kvPair.Value;
                    
                    var fromPos = World.Pos(from) + Vector3.up * 0.1f;

                    // The colour comes from the four-entry gizmoColors array, indexed by the
                    // direction toward the exit.
                    Gizmos.color = gizmoColors[Tile.GetDirectionNonAdjacent(from, to)];
                    Gizmos.DrawCube(fromPos, new Vector3(1, 0.2f, 1));
                }
            }
        }

        public void Awake()
        {
            // Creates the outer map with the custom comparer and caches its inner maps straight
            // away.
            wormholes = new Dictionary<WormholeType, Dictionary<int, int>>(new WormholeTypeEqualityComparer());
            bridges = wormholes.GetSafe(WormholeType.BRIDGE);
            tunnels = wormholes.GetSafe(WormholeType.TUNNEL);
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Fetched again so the caches and whLookup match the wormholes map as it stands at
            // world ready, which may differ from the one created in Awake.
            bridges = wormholes.GetSafe(WormholeType.BRIDGE);
            tunnels = wormholes.GetSafe(WormholeType.TUNNEL);

            whLookup.Clear();
            whLookup.UnionWith(bridges.Keys);
            whLookup.UnionWith(tunnels.Keys);
        }

        private static Color[] gizmoColors = new Color[]
        {
            Color.white, Color.red, Color.yellow, Color.blue
        };

        public void Update()
        {
            if(updatedTiles.Count == 0)
                return;
            
            // Both sets start as copies of the queued tiles. The first tells
            // RevalidateWormholesCrossing which tiles to test spans against. The second collects
            // the tiles to scan and grows with the endpoints of removed wormholes.
            var toRemoveAndRescan = HashSetPool<int>.Get();
            var rescan = HashSetPool<int>.Get();

            foreach (var tile in updatedTiles)
            {
                toRemoveAndRescan.Add(tile);
                rescan.Add(tile);
            }

            RevalidateWormholesCrossing(toRemoveAndRescan, rescan);

            // Tiles that still hold a wormhole after revalidation are skipped, so existing pairs
            // are not scanned again.
            foreach (var tile in rescan)
            {
                if(!HasWormholeAtLocation(tile))
                    ScanTile(tile);
            }
            
            HashSetPool<int>.Return(toRemoveAndRescan);
            HashSetPool<int>.Return(rescan);

            updatedTiles.Clear();
        }

        public bool HasWormholeAtLocation(int tile)
        {
            return whLookup.Contains(tile);
        }

        /// <summary>
        /// Bridges are checked before tunnels; when the tile has no entry, type stays NONE and the
        /// exit stays -1.
        /// </summary>
        public bool TryGetWormholeAtLocation(int tile, out WormholeType type, out int wormholeExit)
        {
            type = WormholeType.NONE;
            wormholeExit = -1;
            
            if (!whLookup.Contains(tile))
                return false;

            if (bridges.TryGetValue(tile, out wormholeExit))
            {
                type = WormholeType.BRIDGE;
                return true;
            }
            if (tunnels.TryGetValue(tile, out wormholeExit))
            {
                type = WormholeType.TUNNEL;
                return true;
            }
            
            return false;
        }

        public override void OnTileUpdate(int tile, WorldUpdateMask updateMask)
        {
            if((updateMask & WorldUpdateMask.WORMHOLES) == WorldUpdateMask.NONE)
                return;
            
            updatedTiles.Add(tile);
        }

        /// <summary>
        /// Walks each wormhole from entry to exit inclusive, using the one-tile index step for its
        /// direction. For example, a step of +1 from tile 10 to tile 13 visits tiles 10, 11, 12 and
        /// 13. Any hit in tiles marks both ends.
        /// </summary>
        private void RevalidateWormholesCrossing(HashSet<int> tiles, HashSet<int> reScan)
        {
            var crossingWormholesEndpoints = HashSetPool<int>.Get();

            foreach(var wormhole in wormholes)
            {
                foreach(var ep in wormhole.Value)
                {
                    var t1 = ep.Key;
                    var t2 = ep.Value;

                    var dir = Tile.GetDirectionNonAdjacent(t1, t2);
                    var inc = Tile.dir4[dir];

                    for (int i = t1; i != t2 + inc; i += inc)
                    {
                        if (tiles.Contains(i))
                        {
                            crossingWormholesEndpoints.Add(t1);
                            crossingWormholesEndpoints.Add(t2);
                            reScan.Add(t1);
                            reScan.Add(t2);
                            break;
                        }
                    }
                }
            }

            // Removal runs after the enumeration, since the maps cannot change while being
            // iterated. Each endpoint is dropped from both type maps and from whLookup, then
            // queued for a rescan.
            foreach (var crossEndpoint in crossingWormholesEndpoints)
            {
                wormholes.GetSafe(WormholeType.BRIDGE).Remove(crossEndpoint);
                wormholes.GetSafe(WormholeType.TUNNEL).Remove(crossEndpoint);
                whLookup.Remove(crossEndpoint);

                reScan.Add(crossEndpoint);
            }
            HashSetPool<int>.Return(crossingWormholesEndpoints);
        }

        /// <summary>
        /// Only a tile carrying a slope block reason can start a wormhole; passing
        /// propagateToOpposite as false stops the exit's scan from scanning back again.
        /// </summary>
        private void ScanTile(int tile, bool propagateToOpposite = true)
        {
            if (wormholes.GetSafe(WormholeType.TUNNEL).ContainsKey(tile) ||
                wormholes.GetSafe(WormholeType.BRIDGE).ContainsKey(tile))
                return;
            
            int iterations = 0;
            var reasons = World.Block.blocked[tile];
            if ((reasons & BlockReason.Slope) != BlockReason.None)
            {
                var slopeReason = ExtractSlopeBlockReason(reasons);
                var forward = GetForwardForSlope(slopeReason);

                bool isWaterSlope = World.Water.IsPartiallyWater(tile);

                var invertedSlopeType = InvertSlopeBlockReason(slopeReason);

                // A partially flooded slope starts a bridge. The search runs against the slope's
                // forward direction, matches a partially flooded tile with the opposite slope, and
                // stops once a step lands on dry land.
                if (isWaterSlope)
                {
                    forward *= -1;

                    var retVal = Search(tile, forward,
                        (x, y) => World.Block.IsBlocked(Tile.GetIndex(x, y), invertedSlopeType) &&
                                  World.Water.IsPartiallyWater(Tile.GetIndex(x, y)),
                        out iterations,
                        (x, y) => !World.Water.IsWater(Tile.GetIndex(x, y)));
                    
                    //bridges must span more than minBridgeSegmentCount steps
                    if (retVal != -1 && WormholeValid(tile, retVal) && iterations >= minBridgeSegmentCount + 1)
                    {
                        wormholes.GetSafe(WormholeType.BRIDGE).Add(tile, retVal);
                        whLookup.Add(tile);
                        if (propagateToOpposite)
                        {
                            ScanTile(retVal, false);
                            return;
                        }
                    }
                }
                else
                {
                    // A dry slope can start a tunnel. The search runs forward for the opposite
                    // slope at the same maximum edge height, and stops when the ground drops or
                    // reaches water.
                    var isNotWaterBlocked = (reasons & BlockReason.Water) == BlockReason.None;
                    if (isNotWaterBlocked)
                    {
                        var maxHeight = World.Height.GetEdgeMaxHeight(tile);
                        var retVal = Search(tile, forward,
	                        (x, y) => World.Height.GetEdgeMaxHeight(Tile.GetIndex(x, y)) == maxHeight &&
	                                  World.Block.IsBlocked(Tile.GetIndex(x, y), invertedSlopeType),
	                        out iterations,
	                        (x, y) => World.Height.GetEdgeMaxHeight(Tile.GetIndex(x, y)) < maxHeight ||
	                                  World.Water.IsWater(Tile.GetIndex(x, y)));
                        
                        if (retVal != -1 && WormholeValid(tile, retVal))
                        {
                            wormholes.GetSafe(WormholeType.TUNNEL).Add(tile, retVal);
                            whLookup.Add(tile);
                            if (propagateToOpposite)
                            {
                                ScanTile(retVal, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a pair only when the tile one step outward beyond each end lies on the map and
        /// is not blocked by blockCheckMask.
        /// </summary>
        private bool WormholeValid(int t1, int t2)
        {
            var dir1 = Tile.GetDirectionNonAdjacent(t1, t2);
            var dir2 = Tile.InvertDirection(dir1);

            int t1x, t1y, t2x, t2y;
            Tile.GetCoordinates(t1, out t1x, out t1y);
            Tile.GetCoordinates(t2, out t2x, out t2y);

            int xdiag1 = t1x, xdiag2 = t2x;
            int ydiag1 = t1y, ydiag2 = t2y;
            Tile.Move(ref xdiag1, ref ydiag1, dir2);
            Tile.Move(ref xdiag2, ref ydiag2, dir1);

            if (Tile.IsValid(xdiag1, ydiag1) && Tile.IsValid(xdiag2, ydiag2))
            {
                var diag1 = Tile.GetIndex(xdiag1, ydiag1);
                var diag2 = Tile.GetIndex(xdiag2, ydiag2);
                if (World.Block.IsBlocked(diag1, blockCheckMask) || World.Block.IsBlocked(diag2, blockCheckMask))
                    return false;

                return true;
            }

            return false;
        }


        delegate bool SearchFunc(int x, int y);

        /// <summary>
        /// Walks from start by dir, counting steps in iterations, and returns the index of the
        /// first tile that passes check, the start tile included. It returns -1 when the walk
        /// leaves the map or breakCondition stops it.
        /// </summary>
        int Search(int start, Int2 dir, SearchFunc check, out int iterations, SearchFunc breakCondition = null)
        {
            int cur_x = 0, cur_y = 0;

            Tile.GetCoordinates(start, out cur_x, out cur_y);
            bool found = false;

            iterations = 0; //start is 0, inclusively

            while (Tile.IsValid(cur_x, cur_y))
            {
                if (check(cur_x, cur_y))
                {
                    found = true;
                    break;
                }
                else
                {
                    cur_x += dir.x;
                    cur_y += dir.y;
                    iterations++;

                    // The break condition is tested only on the tile just stepped onto, never on
                    // the start tile, and not off the map.
                    if (breakCondition != null && Tile.IsValid(cur_x, cur_y) && breakCondition(cur_x, cur_y))
                        break;
                }
            }

            if (found)
            {
                return Tile.GetIndex(cur_x, cur_y);
            }

            return -1;
        }

        /// <summary>
        /// Maps a slope to its unit step; any other reason gives the zero vector.
        /// </summary>
        static Int2 GetForwardForSlope(BlockReason reason)
        {
            switch (reason)
            {
                case BlockReason.SlopeEtoW:
                    return Tile.dir4I[(int) OrthogonalDirection.WEST];

                case BlockReason.SlopeNtoS:
                    return Tile.dir4I[(int) OrthogonalDirection.NORTH];

                case BlockReason.SlopeStoN:
                    return Tile.dir4I[(int) OrthogonalDirection.SOUTH];

                case BlockReason.SlopeWtoE:
                    return Tile.dir4I[(int) OrthogonalDirection.EAST];
            }

            return new Int2();
        }

        public static BlockReason InvertSlopeBlockReason(BlockReason reason)
        {
            switch (reason)
            {
                case BlockReason.SlopeEtoW:
                    return BlockReason.SlopeWtoE;

                case BlockReason.SlopeNtoS:
                    return BlockReason.SlopeStoN;

                case BlockReason.SlopeStoN:
                    return BlockReason.SlopeNtoS;

                case BlockReason.SlopeWtoE:
                    return BlockReason.SlopeEtoW;
            }

            return BlockReason.None;
        }

        /// <summary>
        /// When several slope bits are set, the first match in the order EtoW, NtoS, StoN, WtoE
        /// wins.
        /// </summary>
        public static BlockReason ExtractSlopeBlockReason(BlockReason reason)
        {
            if ((reason & BlockReason.SlopeEtoW) != 0)
                return BlockReason.SlopeEtoW;
            if ((reason & BlockReason.SlopeNtoS) != 0)
                return BlockReason.SlopeNtoS;
            if ((reason & BlockReason.SlopeStoN) != 0)
                return BlockReason.SlopeStoN;
            if ((reason & BlockReason.SlopeWtoE) != 0)
                return BlockReason.SlopeWtoE;
            return BlockReason.None;
        }
    }
}

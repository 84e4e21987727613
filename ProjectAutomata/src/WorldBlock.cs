namespace ProjectAutomata {
    /// <summary>
    /// Why each tile is blocked, as BlockReason flags. Owners of buildings, networks and resource
    /// nodes set and clear their own bits; the terrain bits (Water, the slopes, DiagonalSlope) are
    /// worked out from the corner heights whenever a tile update carries BLOCKMASK.
    /// </summary>
    public class WorldBlock : WorldComponent {
        const BlockReason TerrainReasons = BlockReason.Water | BlockReason.NonFlat;

        [System.NonSerialized] public BlockReason[] blocked;

        /// <summary>
        /// A tile off the map counts as blocked: callers ask about tiles past the map's edge (a building's connection
        /// tile, a footprint at the edge, an overpass whose ends are not set yet).
        /// </summary>
        public bool IsBlocked(int tile, BlockReason reasons) {
            return (uint) tile >= (uint) blocked.Length || (blocked[tile] & reasons) != BlockReason.None;
        }

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            blocked = new BlockReason[World.SizeIndex];
        }

        public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
            if ((updateMask & WorldUpdateMask.BLOCKMASK) == 0)
                return;

            blocked[tile] = (blocked[tile] & ~TerrainReasons) | GetTerrainReasons(tile);
        }

        /// <summary>
        /// A tile is water when its lowest corner is below the water line, as WorldWater decides,
        /// except a shore tile only partly under water (WorldWater.IsPartiallyWater): that is where
        /// a bridge's ramp stands (WormholeManager, AiSharedPathfinder). A ramp has one raised side: the slope flag names the axis, and a tunnel or bridge
        /// search (WormholeManager) walks from it towards the raised side. Any other uneven tile
        /// is a diagonal slope.
        /// </summary>
        BlockReason GetTerrainReasons(int tile) {
            WorldHeight height = world.height;
            TileEdge.GetTileEdges(tile, out int swEdge, out int seEdge, out int nwEdge, out int neEdge);
            byte sw = height.GetEdgeHeight(swEdge), se = height.GetEdgeHeight(seEdge);
            byte nw = height.GetEdgeHeight(nwEdge), ne = height.GetEdgeHeight(neEdge);

            byte min = height.GetEdgeMinHeight(tile), max = height.GetEdgeMaxHeight(tile);
            bool partlyWater = min == WorldWater.WaterLevel - 1 && max == WorldWater.WaterLevel;
            BlockReason reasons = min <= WorldWater.WaterLevel - 1 && !partlyWater ? BlockReason.Water : BlockReason.None;

            if (sw == se && se == nw && nw == ne)
                return reasons;
            if (sw == se && nw == ne)
                return reasons | (nw > sw ? BlockReason.SlopeNtoS : BlockReason.SlopeStoN);
            if (sw == nw && se == ne)
                return reasons | (se > sw ? BlockReason.SlopeWtoE : BlockReason.SlopeEtoW);
            return reasons | BlockReason.DiagonalSlope;
        }
    }
}

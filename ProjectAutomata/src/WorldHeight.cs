using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Terrain height levels, one byte per tile corner on the TileEdge grid, (World.Size + 1)
    /// squared. A tile's own height is that of its south-west corner; level 12 is the water line
    /// and each level is levelHeight world units high.
    /// </summary>
    public class WorldHeight : WorldComponent {
        public float levelHeight = 1f;

        [System.NonSerialized] private byte[] heights;

        /// <summary>
        /// Angle of a ramp that climbs one level over one tile.
        /// </summary>
        public float rampAngle => Mathf.Atan(levelHeight) * Mathf.Rad2Deg;

        /// <summary>
        /// Number of tiles, the bound of the tile indices the tile getters accept.
        /// </summary>
        public int SizeIndex => World.SizeIndex;

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            heights = new byte[(World.Size + 1) * (World.Size + 1)];
        }

        /// <summary>
        /// The live array, not a copy: world generation edits it in place.
        /// </summary>
        public byte[] GetHeightData() {
            return heights;
        }

        public void SetHeightData(byte[] data) {
            heights = data;
        }

        public byte GetEdgeHeight(int edge) {
            return heights[edge];
        }

        public void SetEdgeHeight(int edge, byte height) {
            heights[edge] = height;
        }

        public void SetEdgeHeight(int x, int y, byte height) {
            heights[TileEdge.GetIndex(x, y)] = height;
        }

        /// <summary>
        /// A corner off the map (a brush's tiles at the map's edge) answers as the nearest one on it.
        /// </summary>
        public float GetEdgeHeightFloat(int edge) {
            TileEdge.GetCoordinates(edge, out int x, out int y);
            return GetCorner(x, y) * levelHeight;
        }

        public float GetEdgeHeightFloat(int x, int y) {
            return GetCorner(x, y) * levelHeight;
        }

        /// <summary>
        /// Callers also ask for tiles off the map (a building's footprint at the map's edge, the
        /// tiles beside the last row and column): those answer with the nearest corner on the map.
        /// </summary>
        public byte GetHeightTile(int tile) {
            Tile.GetCoordinates(tile, out int x, out int y);
            return GetCorner(x, y);
        }

        /// <summary>
        /// The height of a corner, or of the nearest corner on the map for one off it.
        /// </summary>
        private byte GetCorner(int x, int y) {
            return heights[TileEdge.GetIndex(Mathf.Clamp(x, 0, World.Size), Mathf.Clamp(y, 0, World.Size))];
        }

        /// <summary>
        /// A tile's height is that of its south-west corner; on the last row and column of the map
        /// it is also given to the outer corners, which no tile owns, so the map's far edges stand
        /// at the height of the tiles beside them.
        /// </summary>
        public void SetHeightTile(int tile, byte height) {
            Tile.GetCoordinates(tile, out int x, out int y);
            heights[TileEdge.GetIndex(x, y)] = height;
            bool lastColumn = x == World.Size - 1, lastRow = y == World.Size - 1;
            if (lastColumn) heights[TileEdge.GetIndex(x + 1, y)] = height;
            if (lastRow) heights[TileEdge.GetIndex(x, y + 1)] = height;
            if (lastColumn && lastRow) heights[TileEdge.GetIndex(x + 1, y + 1)] = height;
        }

        public float GetHeightFloatTile(int tile) {
            return GetHeightTile(tile) * levelHeight;
        }

        /// <summary>
        /// World-space height for an object on the tile, raised by offset; unless it may sit
        /// underwater it is kept on the water surface.
        /// </summary>
        public float GetTileHeightFloat(int tile, float offset, bool canBeUnderwater) {
            float height = GetHeightFloatTile(tile) + offset;
            return canBeUnderwater ? height : Mathf.Max(height, world.water.waterLevel + offset);
        }

        /// <summary>
        /// Lowest of the tile's four corners.
        /// </summary>
        public byte GetEdgeMinHeight(int tile) {
            Tile.GetCoordinates(tile, out int x, out int y);
            return GetEdgeMinHeight(x, y);
        }

        public byte GetEdgeMinHeight(int x, int y) {
            return (byte) Mathf.Min(Mathf.Min(GetCorner(x, y), GetCorner(x + 1, y)), Mathf.Min(GetCorner(x, y + 1), GetCorner(x + 1, y + 1)));
        }

        /// <summary>
        /// Highest of the tile's four corners.
        /// </summary>
        public byte GetEdgeMaxHeight(int tile) {
            Tile.GetCoordinates(tile, out int x, out int y);
            return GetEdgeMaxHeight(x, y);
        }

        public byte GetEdgeMaxHeight(int x, int y) {
            return (byte) Mathf.Max(Mathf.Max(GetCorner(x, y), GetCorner(x + 1, y)), Mathf.Max(GetCorner(x, y + 1), GetCorner(x + 1, y + 1)));
        }

        /// <summary>
        /// The corners of one mesh region, (REGION_SIZE + 1) squared with row stride
        /// REGION_SIZE_PLUS_1, as the terrain mesh generator reads them.
        /// </summary>
        public byte[] GetRegionHeights(int rx, int ry) {
            var regionHeights = new byte[World.REGION_SIZE_PLUS_1 * World.REGION_SIZE_PLUS_1];
            GetRegionHeights(rx, ry, regionHeights);
            return regionHeights;
        }

        public void GetRegionHeights(int rx, int ry, byte[] regionHeights) {
            int x0 = rx * World.REGION_SIZE, y0 = ry * World.REGION_SIZE;
            for (int y = 0; y < World.REGION_SIZE_PLUS_1; y++) {
                for (int x = 0; x < World.REGION_SIZE_PLUS_1; x++)
                    regionHeights[x + y * World.REGION_SIZE_PLUS_1] = heights[TileEdge.GetIndex(x0 + x, y0 + y)];
            }
        }
    }
}

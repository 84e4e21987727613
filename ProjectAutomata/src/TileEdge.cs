using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Static helpers for the corner grid that carries the terrain heights. It has one more row
    /// and column than the tile grid, index = x + y * (World.Size + 1); corner (x, y) is the
    /// south-west corner of tile (x, y), at (x - 0.5, y - 0.5) in world space.
    /// </summary>
    public static class TileEdge {
        static int EdgeSize => World.Size + 1;

        public static int GetIndex(int x, int y) {
            return x + y * EdgeSize;
        }

        public static int GetIndex(Int2 coordinates) {
            return GetIndex(coordinates.x, coordinates.y);
        }

        public static void GetCoordinates(int edge, out int x, out int y) {
            x = edge % EdgeSize;
            y = edge / EdgeSize;
        }

        public static Int2 GetCoordinates(int edge) {
            return new Int2(edge % EdgeSize, edge / EdgeSize);
        }

        public static bool IsValidAndNotBorder(Int2 coordinates, int borderSize) {
            return coordinates.x >= borderSize && coordinates.y >= borderSize &&
                   coordinates.x < EdgeSize - borderSize && coordinates.y < EdgeSize - borderSize;
        }

        /// <summary>
        /// World-space position of the corner at its current terrain height.
        /// </summary>
        public static Vector3 GetWorldspace(int edge) {
            GetCoordinates(edge, out int x, out int y);
            return new Vector3(x - 0.5f, World.Height.GetEdgeHeightFloat(edge), y - 0.5f);
        }

        /// <summary>
        /// The four corners of a tile in the order south-west, south-east, north-west, north-east;
        /// read in the order first, third, fourth, second they go clockwise seen from above.
        /// </summary>
        public static void GetTileEdges(int tile, out int sw, out int se, out int nw, out int ne) {
            Tile.GetCoordinates(tile, out int x, out int y);
            sw = GetIndex(x, y);
            se = sw + 1;
            nw = sw + EdgeSize;
            ne = nw + 1;
        }

        public static void GetTileEdges(int tile, List<int> edges) {
            GetTileEdges(tile, out int sw, out int se, out int nw, out int ne);
            edges.Add(sw);
            edges.Add(se);
            edges.Add(nw);
            edges.Add(ne);
        }

        /// <summary>
        /// Appends the valid tiles that share the corner, at most four.
        /// </summary>
        public static void GetTilesOnEdge(int edge, ICollection<int> tiles) {
            GetCoordinates(edge, out int x, out int y);
            for (int ty = y - 1; ty <= y; ty++) {
                for (int tx = x - 1; tx <= x; tx++) {
                    if (Tile.IsValid(tx, ty))
                        tiles.Add(Tile.GetIndex(tx, ty));
                }
            }
        }

        /// <summary>
        /// Appends the corners of the rectangle spanned by two corners, both included.
        /// </summary>
        public static void GetAllEdgesRect(int cornerA, int cornerB, List<int> edges) {
            GetCoordinates(cornerA, out int ax, out int ay);
            GetCoordinates(cornerB, out int bx, out int by);
            for (int y = Mathf.Min(ay, by); y <= Mathf.Max(ay, by); y++) {
                for (int x = Mathf.Min(ax, bx); x <= Mathf.Max(ax, bx); x++)
                    edges.Add(GetIndex(x, y));
            }
        }
    }
}

using System.Collections.Generic;

namespace ProjectAutomata {
    /// <summary>
    /// Height edits on tile corners. An operation is a map from corner index to its new height
    /// level; it is prepared (and widened so that neighbouring corners never differ by more than
    /// one level), previewed on copies of the region height arrays, then applied to the world.
    /// </summary>
    public class Terraforming : WorldComponent {
        const int MAX_SLOPE = 1;

        /// <summary>
        /// Fills modifiedEdges with the new height of each selected corner (heightLevel itself
        /// when flattening, the corner's height plus heightLevel when offsetting) and of the
        /// corners around it that must follow, and modifiedRegions with the mesh regions they
        /// touch. False when a height would leave the byte range.
        /// </summary>
        public bool PrepareTerraformingOperation(List<int> selectedEdges, int heightLevel, TerraformingMode mode,
            Dictionary<int, byte> modifiedEdges, List<int> modifiedRegions) {
            WorldHeight height = world.height;
            foreach (int edge in selectedEdges) {
                int newHeight = mode == TerraformingMode.FLATTEN ? heightLevel : height.GetEdgeHeight(edge) + heightLevel;
                if (newHeight < byte.MinValue || newHeight > byte.MaxValue)
                    return false;
                modifiedEdges[edge] = (byte) newHeight;
            }

            PostProcessTerraformingOperation(modifiedEdges);

            foreach (int edge in modifiedEdges.Keys)
                AddRegionsOfEdge(edge, modifiedRegions);
            return true;
        }

        /// <summary>
        /// Adds the surrounding corners that have to move so that no two corners next to each
        /// other differ by more than one level; the given corners keep their heights.
        /// </summary>
        public void PostProcessTerraformingOperation(Dictionary<int, byte> modifiedEdges) {
            WorldHeight height = world.height;
            int edgeSize = World.Size + 1;
            var fixedEdges = new HashSet<int>(modifiedEdges.Keys);
            var open = new Queue<int>(modifiedEdges.Keys);
            while (open.Count > 0) {
                int edge = open.Dequeue();
                int h = modifiedEdges[edge];
                TileEdge.GetCoordinates(edge, out int x, out int y);
                for (int i = 0; i < Tile.dir4I.Length; i++) {
                    int nx = x + Tile.dir4I[i].x, ny = y + Tile.dir4I[i].y;
                    if (nx < 0 || ny < 0 || nx >= edgeSize || ny >= edgeSize)
                        continue;

                    int neighbour = TileEdge.GetIndex(nx, ny);
                    if (fixedEdges.Contains(neighbour))
                        continue;

                    int nh = modifiedEdges.TryGetValue(neighbour, out byte proposed) ? proposed : height.GetEdgeHeight(neighbour);
                    int limited = UnityEngine.Mathf.Clamp(nh, h - MAX_SLOPE, h + MAX_SLOPE);
                    if (limited == nh)
                        continue;

                    modifiedEdges[neighbour] = (byte) limited;
                    open.Enqueue(neighbour);
                }
            }
        }

        /// <summary>
        /// Writes the new heights into per-region copies of the heights (keyed by region index,
        /// laid out as WorldHeight.GetRegionHeights gives them), leaving the world unchanged.
        /// </summary>
        public void TerraformPreview(Dictionary<int, byte[]> regionalHeights, Dictionary<int, byte> modifiedEdges) {
            var regions = new List<int>(4);
            foreach (KeyValuePair<int, byte> kvp in modifiedEdges) {
                TileEdge.GetCoordinates(kvp.Key, out int x, out int y);
                regions.Clear();
                AddRegionsOfEdge(kvp.Key, regions);
                foreach (int region in regions) {
                    if (!regionalHeights.TryGetValue(region, out byte[] heights))
                        continue;

                    Tile.GetRegionCoordinates(region, out int rx, out int ry);
                    int localX = x - rx * World.REGION_SIZE, localY = y - ry * World.REGION_SIZE;
                    heights[localX + localY * World.REGION_SIZE_PLUS_1] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Applies the heights and queues a full update of every tile that has one of the
        /// corners, which refreshes water, blocking, wormholes and the region meshes.
        /// </summary>
        public void Terraform(Dictionary<int, byte> modifiedEdges) {
            WorldHeight height = world.height;
            var tiles = new HashSet<int>();
            foreach (KeyValuePair<int, byte> kvp in modifiedEdges) {
                height.SetEdgeHeight(kvp.Key, kvp.Value);
                TileEdge.GetTilesOnEdge(kvp.Key, tiles);
            }

            foreach (int tile in tiles)
                world.UpdateTile(tile, WorldUpdateMask.ALL);
        }

        /// <summary>
        /// A corner on a region's boundary belongs to the meshes on both sides of it.
        /// </summary>
        static void AddRegionsOfEdge(int edge, List<int> regions) {
            TileEdge.GetCoordinates(edge, out int x, out int y);
            for (int ry = (y - 1) / World.REGION_SIZE; ry <= y / World.REGION_SIZE; ry++) {
                for (int rx = (x - 1) / World.REGION_SIZE; rx <= x / World.REGION_SIZE; rx++) {
                    if (rx < 0 || ry < 0 || rx >= World.RegionCount || ry >= World.RegionCount)
                        continue;

                    int region = Tile.GetRegionIndex(rx, ry);
                    if (!regions.Contains(region))
                        regions.Add(region);
                }
            }
        }
    }
}

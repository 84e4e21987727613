/*
 * Static helpers for tile-based terrain. They collect tile indices within a radius, emit the two
 * triangles of a single tile's surface either into caller-owned lists or through a
 * ProceduralMeshGenerator, and sample tile heights on a grid placed by a Unity TerrainData
 * heightmap. Surface corners use the tile and its east, north and north-east neighbours, each
 * raised to the water level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public static class TerrainHelper {
        /// <summary>
        /// Scans offsets from -radius to radius - 1 on each axis and keeps tiles that lie in the
        /// world and are closer than radius by Tile.Distance. For radius 2 that is 16 candidates at
        /// offsets -2 to 1; a radius of 0 or less returns an empty array.
        /// </summary>
        public static int[] GetTilesInRadius(int pX, int pY, int radius) {
            var tiles = new List<int>();
            int index = Tile.GetIndex(pX, pY);
            Int2 csPos = Tile.GetCoordinates(index);
            for (int i = -Mathf.CeilToInt(radius); i < radius; i++) {
                for (int j = -Mathf.CeilToInt(radius); j < radius; j++) {
                    int x = csPos.x + i;
                    int y = csPos.y + j;
                    int tileIndex = Tile.GetIndex(x, y);
                    if(Tile.IsValid(x, y) && Tile.Distance(tileIndex, index) < radius) tiles.Add(tileIndex);
                }
            }
            return tiles.ToArray();
        }

        /// <summary>
        /// Appends six unshared vertices with up normals and zero UVs, and six indices numbered
        /// from indices.Count. That numbering is correct only when indices.Count equals
        /// positions.Count on entry.
        /// </summary>
        public static void GenerateTileFaces(int x, int y, 
            List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs, List<int> indices) {

            // sw takes this tile's height, se the x+1 tile's, nw the y+1 tile's and ne the x+1,y+1
            // tile's, each floored at waterLevel.
            float height = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x, y)), World.Water.waterLevel);
            float east = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y)), World.Water.waterLevel);
            float north = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x, y + 1)), World.Water.waterLevel);
            float northEast = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y + 1)), World.Water.waterLevel);
            // True when exactly the east corner, or exactly the north corner, differs from the
            // other three; for example, height, north and northEast at 2 with east at 3. Flipped,
            // the split runs ne to sw so the odd corner sits alone in one triangle and the other
            // triangle stays level; otherwise the split runs nw to se.
            bool flip = (east != height && height == north && height == northEast) 
                     || (height == east && height == northEast && height != north);
            
            Vector3 pos = World.Pos(x, y);
            Vector3 sw = pos + (Vector3.left + Vector3.back) * 0.5f;
            Vector3 se = pos + (Vector3.right + Vector3.back) * 0.5f;
            Vector3 nw = pos + (Vector3.left + Vector3.forward) * 0.5f;
            Vector3 ne = pos + (Vector3.right + Vector3.forward) * 0.5f;
            sw.y = height + 0.01f;
            se.y = east + 0.01f;
            nw.y = north + 0.01f;
            ne.y = northEast + 0.01f;

            int idxCount;
            
            if (flip) {
                positions.Add(nw);
                positions.Add(ne);
                positions.Add(sw);
                positions.Add(ne);
                positions.Add(se);
                positions.Add(sw);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                idxCount = indices.Count;
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
            } else {
                positions.Add(sw);
                positions.Add(nw);
                positions.Add(se);
                positions.Add(nw);
                positions.Add(ne);
                positions.Add(se);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                idxCount = indices.Count;
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
                indices.Add(idxCount++);
            }
        }

        /// <summary>
        /// Same corners and split as the list overload, but it uses verticalOffset instead of 0.01
        /// and adds each triangle through its own AddFace call with zero normals.
        /// </summary>
        [System.Obsolete("This has absolutely poor performance!")]
        public static void GenerateTileFaces(int x, int y, float verticalOffset, ProceduralMeshGenerator generator) {
            float height = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x, y)), World.Water.waterLevel);
            float east = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y)), World.Water.waterLevel);
            float north = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x, y + 1)), World.Water.waterLevel);
            float northEast = Mathf.Max(World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y + 1)), World.Water.waterLevel);
            bool flip = (east != height && height == north && height == northEast) 
                     || (height == east && height == northEast && height != north);
            
            Vector3 pos = World.Pos(x, y);
            Vector3 sw = pos + (Vector3.left + Vector3.back) * 0.5f;
            Vector3 se = pos + (Vector3.right + Vector3.back) * 0.5f;
            Vector3 nw = pos + (Vector3.left + Vector3.forward) * 0.5f;
            Vector3 ne = pos + (Vector3.right + Vector3.forward) * 0.5f;
            sw.y = height + verticalOffset;
            se.y = east + verticalOffset;
            nw.y = north + verticalOffset;
            ne.y = northEast + verticalOffset;

            if(flip) {
                generator.AddFace(new [] { nw, ne, sw }, new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero }, 
                    new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero }, new [] { 0, 1, 2 });
                generator.AddFace(new [] { ne, se, sw }, new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero }, 
                        new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero }, new [] { 0, 1, 2 });
            } else {
                generator.AddFace(new [] { sw, nw, se }, new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero }, 
                    new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero }, new [] { 0, 1, 2 });
                generator.AddFace(new [] { nw, ne, se }, new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero }, 
                        new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero }, new [] { 0, 1, 2 });
            }
        }

        /// <summary>
        /// Heights come from the tiles starting at the tile under center. x and z are laid out one
        /// unit per point from center's heightmap position minus 0.5. Tiles outside the world use
        /// level 6.
        /// </summary>
        public static Vector3[,] GetHeights(TerrainData td, Vector3 center, Int2 size) {
            Int2 npos = Tile.GetCoordinates(center);
            Int2 pos = GetTerrainPos(td, new Vector3(center.x, center.y, center.z));
            var points = new Vector3[size.x, size.y];
            Vector3 offset = new Vector3(pos.x - 0.5f, 0, pos.y - 0.5f);
            for (int y = 0; y < size.y; y++) {
                for (int x = 0; x < size.x; x++) {
                    int gx = x + npos.x; 
                    int gy = y + npos.y;
                    int index = Tile.GetIndex(gx, gy);
                    int tHeight = Tile.IsValid(index) ? World.Height.GetHeightTile(index) : 6;
                    float height = tHeight * World.Height.levelHeight;
                    points[x, y] = new Vector3(offset.x + x, height, offset.z + y);
                }
            }
            return points;
        }
        
        /// <summary>
        /// Computes the fraction of the terrain size times the heightmap resolution, truncated
        /// toward zero: x 250 on a 1000-wide terrain with heightmapWidth 513 gives 128.25, so 128.
        /// </summary>
        public static Int2 GetTerrainPos(TerrainData data, Vector3 pos) {
            float xp = pos.x / data.size.x;
            float zp = pos.z / data.size.z;
            
            float xf = xp * data.heightmapWidth;
            float yf = zp * data.heightmapHeight;
            
            return new Int2((int) xf, (int) yf);
        }
    }
}

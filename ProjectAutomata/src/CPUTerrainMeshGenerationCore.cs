/*
 * Builds terrain meshes on the CPU for one 32×32 block of tiles. Create turns a 33×33 grid of byte
 * corner levels and per-cell biome values into two flat-shaded triangles per cell, written into
 * instance buffers that each call clears and reuses. CreateDrape builds vertical skirt walls along
 * the world-border edges of a region through ProceduralMeshGenerator, using World for heights,
 * world size and water level. Because the buffers belong to the instance, calls to Create on one
 * instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata {
    public class CPUTerrainMeshGenerationCore : ITerrainMeshGenerationCore {
        /// <summary>
        /// Tiles per region side. The buffer sizes and CreateDrape's region-to-tile offset derive
        /// from it, while Create's 1024 cell count and 33 row stride are literals that match 32.
        /// </summary>
        private const int MESH_PARALLEL_BATCH_SIZE = 32;

        // Buffers are allocated once and reused for every mesh to avoid repeated garbage collection.
        private readonly Vector3[] tan1;
        private readonly Vector3[] tan2;
        private readonly Vector3[] vertices;
        private readonly Vector3[] normals;
        private readonly Vector2[] uvs;
        private readonly int[] triangles;

        private static float levelHeight => World.Height.levelHeight;

        public CPUTerrainMeshGenerationCore() {            
            tan1 = new Vector3[65535];
            tan2 = new Vector3[65535];
            // 32*32*6
            vertices = new Vector3[MESH_PARALLEL_BATCH_SIZE * MESH_PARALLEL_BATCH_SIZE * 6];
            normals = new Vector3[vertices.Length];
            uvs = new Vector2[vertices.Length];
            // Same length as vertices because every vertex slot is referenced by exactly one
            // triangle index.
            triangles = new int[MESH_PARALLEL_BATCH_SIZE * MESH_PARALLEL_BATCH_SIZE * 6];
        }

        /// <summary>
        /// Chooses the diagonal that splits a cell. Create passes the x,y corner first and the
        /// x+1,y+1 corner last, so only that diagonal's ends are compared: true keeps that split,
        /// and false switches to the other diagonal. Corner heights are whole multiples of
        /// levelHeight, so for levelHeight above 0.1 any one-level step returns false; for example,
        /// with levelHeight 1, levels 2 and 3 differ by 1, which is more than 0.9.
        /// </summary>
        private bool CalculateFlip(float ah, float bh, float ch, float dh) {
            if(ah - dh > (levelHeight - 0.1f) || dh - ah > (levelHeight - 0.1f)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Emits one strip of vertical quads, two triangles per tile, along a region edge. Only one
        /// loop does work per call: for xDir 1 and yDir 0, yEnd equals yStart and the y loop is
        /// empty, and the reverse holds for a vertical strip. With heightClamp NaN, the wall runs
        /// from the ground at each tile end down to bottomHeight; with a clamp, it runs from the
        /// clamp height down to the ground. Faces carry zero normals.
        /// </summary>
        private void CreateEdgeDrape(int xStart, int yStart, int xDir, int yDir, int size, float bottomHeight, ProceduralMeshGenerator meshGenerator, Func<int, int, bool> tileValidator = null, float heightClamp = float.NaN, float offset = 0f, bool flip = false) {
            int xEnd = xStart + xDir * size;
            int yEnd = yStart + yDir * size;
            float topHeight = bottomHeight;
            float height = float.IsNaN(heightClamp) ? GetHeightAtPoint(xStart, yStart) : heightClamp;

            // U advances by dist per tile: with waterLevel 4 and bottomHeight 0, dist is 0.25, so
            // tile 10 spans u 2.5 to 2.75.
            float dist = 1f / (World.Water.waterLevel - bottomHeight);

            for(int x = xStart; x < xEnd; x++) {
                if(tileValidator != null && !tileValidator(x, yStart))
                    continue;

                // With a clamp, the ground heights at this tile's two ends become the wall's lower
                // edge, replacing the bottomHeight argument.
                if(!float.IsNaN(heightClamp)) {
                    bottomHeight = GetHeightAtPoint(x, yStart);
                    topHeight = GetHeightAtPoint(Mathf.Min(x + 1, World.Size - 1), yStart);
                }

                float nextHeight = float.IsNaN(heightClamp) ? GetHeightAtPoint(Mathf.Min(x + 1, World.Size - 1), yStart) : heightClamp;
                // Without a clamp, a tile whose ground lies below bottomHeight at both ends is
                // skipped, since its quad would be inverted.
                if(float.IsNaN(heightClamp) && bottomHeight > height && topHeight > nextHeight) {
                    continue;
                }

                float left = x * dist;
                float right = left + dist;

                // The first triangle is top-left, top-right, bottom-right, and positions2 closes
                // the quad. offset shifts the wall across the strip: 0 places it at yStart - 0.5
                // and 1 places it at yStart + 0.5.
                Vector3[] positions = new[] {
                    new Vector3(x - 0.5f, height, yStart - 0.5f + offset),
                    new Vector3(x + 0.5f, nextHeight, yStart - 0.5f + offset),
                    new Vector3(x + 0.5f, topHeight, yStart - 0.5f + offset)
                };
                Vector3[] positions2 = new[] {
                    new Vector3(x - 0.5f, height, yStart - 0.5f + offset),
                    new Vector3(x + 0.5f, topHeight, yStart - 0.5f + offset),
                    new Vector3(x - 0.5f, bottomHeight, yStart - 0.5f + offset)
                };
                Vector2[] uvs = new[] {
                    new Vector2(left, 1f),
                    new Vector2(right, 1f),
                    new Vector2(right, 0f)
                };
                Vector2[] uvs2 = new[] {
                    new Vector2(left, 1f),
                    new Vector2(right, 0f),
                    new Vector2(left, 0f)
                };
                // flip true keeps 2,1,0 and false uses 0,1,2, so flip reverses the winding and
                // turns the wall to face the other side.
                int[] tris = new [] { 2, 1, 0 };
                Vector3[] normals = new[] { Vector3.zero, Vector3.zero, Vector3.zero };
                meshGenerator.AddFace(positions, normals, uvs, flip ? tris : tris.Reverse().ToArray());
                meshGenerator.AddFace(positions2, normals, uvs2, flip ? tris : tris.Reverse().ToArray());

                // The right-end height becomes the next tile's left end so neighbouring quads
                // meet.
                if(float.IsNaN(heightClamp))
                    height = nextHeight;
            }
            // The y strip mirrors the x strip, with the wall in the plane x = xStart - 0.5 +
            // offset.
            height = float.IsNaN(heightClamp) ? GetHeightAtPoint(xStart, yStart) : heightClamp;
            for(int y = yStart; y < yEnd; y++) {
                if(tileValidator != null && !tileValidator(xStart, y))
                    continue;

                if(!float.IsNaN(heightClamp)) {
                    bottomHeight = GetHeightAtPoint(xStart, y);
                    topHeight = GetHeightAtPoint(xStart, Mathf.Min(y + 1, World.Size - 1));
                }

                float nextHeight = float.IsNaN(heightClamp) ? GetHeightAtPoint(xStart, Mathf.Min(y + 1, World.Size - 1)) : heightClamp;
                if(float.IsNaN(heightClamp) && bottomHeight > height && topHeight > nextHeight) {
                    continue;
                }

                float bottom = y * dist;
                float top = bottom + dist;

                Vector3[] positions = new[] {
                    new Vector3(xStart - 0.5f + offset, height, y - 0.5f),
                    new Vector3(xStart - 0.5f + offset, nextHeight, y + 0.5f),
                    new Vector3(xStart - 0.5f + offset, topHeight, y + 0.5f)
                };
                Vector3[] positions2 = new[] {
                    new Vector3(xStart - 0.5f + offset, height, y - 0.5f),
                    new Vector3(xStart - 0.5f + offset, topHeight, y + 0.5f),
                    new Vector3(xStart - 0.5f + offset, bottomHeight, y - 0.5f)
                };

                Vector2[] uvs = new[] {
                    new Vector2(bottom, 1f),
                    new Vector2(top, 1f),
                    new Vector2(top, 0f)
                };
                Vector2[] uvs2 = new[] {
                    new Vector2(bottom, 1f),
                    new Vector2(top, 0f),
                    new Vector2(bottom, 0f),
                };
                int[] tris2 = new [] { 2, 1, 0 };
                Vector3[] normals = new[] { Vector3.zero, Vector3.zero, Vector3.zero };
                meshGenerator.AddFace(positions, normals, uvs, flip ? tris2 : tris2.Reverse().ToArray());
                meshGenerator.AddFace(positions2, normals, uvs2, flip ? tris2 : tris2.Reverse().ToArray());

                if(float.IsNaN(heightClamp))
                    height = nextHeight;
            }
        }

        /// <summary>
        /// Row-major lookup, x + y * World.Size, scaled to world units; x and y are not
        /// bounds-checked here.
        /// </summary>
        private float GetHeightAtPoint(int x, int y) {
            return World.Height.GetHeightTile(x + (y) * World.Size) * World.Height.levelHeight;
        }
        /// <summary>
        /// heightData is a 33×33 row-major grid of corner levels, one more than the cells per side.
        /// biomeData holds one value per cell, indexed as x + y * 32. cutouts lists cells to leave
        /// empty. heightClamp is NaN for real terrain, or a height that turns the block into a flat
        /// sheet.
        /// </summary>
        public Mesh Create(byte[] heightData, Biome[] biomeData, List<int> cutouts, float heightClamp, bool calculateTangents = false) {            
            System.Array.Clear(tan1, 0, tan1.Length);
            System.Array.Clear(tan2, 0, tan2.Length);

            // Skipped cells write nothing, so clearing leaves their six triangle indices at 0,0,0,
            // which covers no area, instead of faces left over from the previous mesh.
            System.Array.Clear(vertices, 0, vertices.Length);
            System.Array.Clear(normals, 0, normals.Length);
            System.Array.Clear(uvs, 0, uvs.Length);
            System.Array.Clear(triangles, 0, triangles.Length);
            int vertidx = 0;
            var lockObject = new object();
            // Called with 1024, the cell count of the block. Each index owns buffer slots index*6
            // to index*6+5, so no two cells write the same slot; for example, index 37 is cell x
            // 5, y 1.
            Parallel.For(1024, MESH_PARALLEL_BATCH_SIZE,
                        (index) => {
                            
                            int x = index % MESH_PARALLEL_BATCH_SIZE;
                            int y = index / MESH_PARALLEL_BATCH_SIZE;
                            // Picks a tile of a 4×4 texture atlas: iInt % 4 is the column and iInt
                            // / 4 is the row, so values 0 to 15 cover the atlas.
                            int iInt = (byte) biomeData[index];
                            if (cutouts.Contains(index))
                            {
                                return;
                            }

                            Vector3 normal;
                            // Stride 33: for cell 5,1 the reads are entries 38 (x,y), 71 (x,y+1),
                            // 39 (x+1,y) and 72 (x+1,y+1). north_east is therefore the y+1 corner
                            // and south_west is the x+1 corner.
                            float north_west_height = ((float)heightData[x + y * 33] * levelHeight);
                            float north_east_height = ((float)heightData[x + (y + 1) * 33]) * levelHeight;
                            float south_west_height = ((float)heightData[(x + 1) + (y) * 33]) * levelHeight;
                            float south_east_height = ((float)heightData[(x + 1) + (y + 1) * 33]) * levelHeight;

                            // The 0.01 inset and 0.23 span keep the UVs inside one quarter-wide
                            // atlas tile with a 0.01 margin: biome 6 gives u 0.51 to 0.74 and v
                            // 0.26 to 0.49.
                            float u_coord = (float)(iInt % 4) / 4.0f + 0.01f;
                            float v_coord = (float)(iInt / 4) / 4.0f + 0.01f;

                        float nw_u_coord = u_coord + 0.23f;
                        float nw_v_coord = v_coord;

                        float ne_u_coord = u_coord;
                        float ne_v_coord = v_coord + 0.23f;

                        float se_u_coord = u_coord + 0.23f;
                        float se_v_coord = v_coord + 0.23f;

                        // With a clamp, cells with all four corners above it are dropped, and
                        // every other cell is flattened to the clamp height.
                        if (!float.IsNaN(heightClamp)) {
                            if(north_west_height > heightClamp && south_west_height > heightClamp && north_east_height > heightClamp && south_east_height > heightClamp) {
                                return;
                            }

                            float clamp = heightClamp;
                            north_east_height = clamp;
                            south_east_height = clamp;
                            south_west_height = clamp;
                            north_west_height = clamp;
                        }
                        if(CalculateFlip(north_west_height, south_west_height, north_east_height, south_east_height)) {
                            Vector3 va = new Vector3(x, north_west_height, y);
                            Vector3 vb = new Vector3(x, north_east_height, y + 1);
                            Vector3 vc = new Vector3(x + 1, south_east_height, y + 1);

                            // Each face gets its own normal from the cross product of two edges,
                            // and its three vertices share it, giving flat shading.
                            normal = Vector3.Cross(vb - va, vc - va).normalized;

                            Vector2 a_uv = new Vector2(u_coord, v_coord);
                            Vector2 b_uv = new Vector2(nw_u_coord, nw_v_coord);
                            Vector2 c_uv = new Vector2(se_u_coord, se_v_coord);
                        
                            // The lock keeps the shared vertidx consistent while one body writes
                            // its slots. triangles[vertidx] = vertidx++ stores the slot's own
                            // number and then advances, so triangles[i] equals i.
                            lock (lockObject)
                            {
                                vertidx = (index * (6));
                                vertices[vertidx] = va;
                                normals[vertidx] = normal;
                                uvs[vertidx] = a_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vb;
                                normals[vertidx] = normal;
                                uvs[vertidx] = b_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vc;
                                normals[vertidx] = normal;
                                uvs[vertidx] = c_uv;
                                triangles[vertidx] = vertidx++;
                            }

                            va = new Vector3(x, north_west_height, y);
                            vb = new Vector3(x + 1, south_east_height, y + 1);
                            vc = new Vector3(x + 1, south_west_height, y);

                            normal = Vector3.Cross(vb - va, vc - va).normalized;

                            a_uv = new Vector2(u_coord, v_coord);
                            b_uv = new Vector2(se_u_coord, se_v_coord);
                            c_uv = new Vector2(ne_u_coord, ne_v_coord);

                            lock (lockObject)
                            {
                                vertidx = (index * (6)) + 3;
                                vertices[vertidx] = va;
                                normals[vertidx] = normal;
                                uvs[vertidx] = a_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vb;
                                normals[vertidx] = normal;
                                uvs[vertidx] = b_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vc;
                                normals[vertidx] = normal;
                                uvs[vertidx] = c_uv;
                                triangles[vertidx] = vertidx++;
                            }
                        }
                        else {
                            // Other diagonal: triangles x,y / x,y+1 / x+1,y and x,y+1 / x+1,y+1 /
                            // x+1,y.
                            Vector3 va = new Vector3(x, north_west_height, y);
                            Vector3 vb = new Vector3(x, north_east_height, y + 1);   
                            Vector3 vc = new Vector3(x + 1, south_west_height, y);   

                            normal = Vector3.Cross(vb - va, vc - va).normalized;

                            Vector2 a_uv = new Vector2(u_coord, v_coord);
                            Vector2 b_uv = new Vector2(nw_u_coord, nw_v_coord);
                            Vector2 c_uv = new Vector2(ne_u_coord, ne_v_coord);

                            lock (lockObject)
                            {
                                vertidx = (index * (6));
                                vertices[vertidx] = va;
                                normals[vertidx] = normal;
                                uvs[vertidx] = a_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vb;
                                normals[vertidx] = normal;
                                uvs[vertidx] = b_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vc;
                                normals[vertidx] = normal;
                                uvs[vertidx] = c_uv;
                                triangles[vertidx] = vertidx++;
                            }
                            va = new Vector3(x, north_east_height, y + 1);
                            vb = new Vector3(x + 1, south_east_height, y + 1);
                            vc = new Vector3(x + 1, south_west_height, y);

                            normal = Vector3.Cross(vb - va, vc - va).normalized;


                            a_uv = new Vector2(nw_u_coord, nw_v_coord);
                            b_uv = new Vector2(se_u_coord, se_v_coord);
                            c_uv = new Vector2(ne_u_coord, ne_v_coord);

                            lock (lockObject)
                            {
                                vertidx = (index * (6)) + 3;
                                vertices[vertidx] = va;
                                normals[vertidx] = normal;
                                uvs[vertidx] = a_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vb;
                                normals[vertidx] = normal;
                                uvs[vertidx] = b_uv;
                                triangles[vertidx] = vertidx++;
                                vertices[vertidx] = vc;
                                normals[vertidx] = normal;
                                uvs[vertidx] = c_uv;
                                triangles[vertidx] = vertidx++;
                            }
                        }
                        return;
                }
            );            
            // Vertices are assigned before triangles so each index already refers to an existing
            // vertex; 6144 vertices fit within 16-bit indices.
            var mesh = new Mesh {
                vertices = vertices,
                triangles = triangles,
                uv = uvs,
                normals = normals
            };
            return mesh;
        }

        /// <summary>
        /// Builds the skirt for region rx, ry. Only border regions get walls: the bottom tile row
        /// or the top row (offset 1, reversed winding), and the left or right column likewise.
        /// Because of the else-if, a one-region world gets only the min edges, and interior regions
        /// add no faces. Normals are recalculated because the faces carry zero normals.
        /// </summary>
        public Mesh CreateDrape(int rx, int ry, float bottomHeight, float heightClamp = float.NaN, Func<int, int, bool> tileValidator = null) {
            bool yMax = ry == World.RegionCount - 1;
            bool yMin = ry == 0;
            bool xMin = rx == 0;
            bool xMax = rx == World.RegionCount - 1;

            int xOffset = rx * MESH_PARALLEL_BATCH_SIZE;
            int yOffset = ry * MESH_PARALLEL_BATCH_SIZE;

            ProceduralMeshGenerator meshGenerator = new ProceduralMeshGenerator(MeshTopology.Triangles);
            if(yMin) {
                CreateEdgeDrape(xOffset, yOffset, 1, 0, MESH_PARALLEL_BATCH_SIZE, bottomHeight, meshGenerator, tileValidator, heightClamp, 0f, false);
            } else if(yMax) {
                CreateEdgeDrape(xOffset, yOffset + MESH_PARALLEL_BATCH_SIZE - 1, 1, 0, MESH_PARALLEL_BATCH_SIZE, bottomHeight, meshGenerator, tileValidator, heightClamp, 1f, true);
            }

            if(xMin) {
                CreateEdgeDrape(xOffset, yOffset, 0, 1, MESH_PARALLEL_BATCH_SIZE, bottomHeight, meshGenerator, tileValidator, heightClamp, 0f, true);
            } else if(xMax) {
                CreateEdgeDrape(xOffset + MESH_PARALLEL_BATCH_SIZE - 1, yOffset, 0, 1, MESH_PARALLEL_BATCH_SIZE, bottomHeight, meshGenerator, tileValidator, heightClamp, 1f, false);
            }
          
            Mesh mesh = meshGenerator.CreateMesh();
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}

/*
 * Carves rivers into the terrain height map during world generation, unless a heightmap was
 * imported. Execute builds a per-tile cost grid from fractal noise, an optional threshold and a
 * circular mask, then sets up an A* pathfinder whose step cost reads that grid. Each river picks a
 * source and a destination on different map borders, finds a path between them, and lowers edge
 * heights along it with noisy width and depth. Source and destination tiles go into
 * _reservedTiles, so later rivers score lower near them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/River")]
    public class RiverWGOperation : WGOperation {
        
        /// <summary>
        /// A straight piece of the path from p to q, covering path indices minIndex to maxIndex.
        /// </summary>
        private struct Segment {
            
            public Vector2 p;
            public Vector2 q;
            public int minIndex;
            public int maxIndex;

            /// <summary>
            /// Maps a projection fraction t along the segment to a path index. For example,
            /// minIndex 16, maxIndex 32 and t 0.5 give 24.
            /// </summary>
            public int GetIndex(float t) {
                return minIndex + Mathf.RoundToInt(t * (maxIndex - minIndex));
            }
            
            /// <summary>
            /// The 2D cross product of q - p and v - p, which is positive on one side of the line,
            /// negative on the other and zero on it.
            /// </summary>
            public float GetSide(Vector2 v)
            {
                Vector2 dir = q - p;
                return (v.y - p.y) * dir.x - (v.x - p.x) * dir.y;
            }
        }
        
        /// <summary>
        /// Execute never clears this list, so tiles reserved by earlier runs on the same instance
        /// still lower scores.
        /// </summary>
        private List<int> _reservedTiles = new List<int>();

        /// <summary>
        /// Number of candidate tiles tried for a source or destination before the best one seen is
        /// taken.
        /// </summary>
        public int findRiverTilesPanic = 1000;
        
        /// <summary>
        /// Fraction of World.Size a destination must be from its source to avoid any distance
        /// penalty.
        /// </summary>
        [Range(0f, 1f)]
        public float minRiverLengthFactor = 0.75f;
        
        /// <summary>
        /// Fraction of World.Size within which reserved tiles halve a candidate's score.
        /// </summary>
        [Range(0f, 1f)]
        public float minRiverDistanceFactor = 0.75f;
        
        /// <summary>
        /// When above 0, normalized costs become 0 below this value and 1 otherwise.
        /// </summary>
        [Range(0f, 1f)]
        public float pathfinderNoiseThreshold = 0.5f;
        
        /// <summary>
        /// When above 0, tiles outside a circle of this fraction of half the world size get full
        /// cost.
        /// </summary>
        [Range(0f, 1f)]
        public float pathfinderMaxDistanceFromCenter = 0.85f;
        
        public int maxCost = 1000;
        
        /// <summary>
        /// Every cost is scaled by 1 - straightness^straightnessExponent. For example, 0.5 with
        /// exponent 3 gives 0.875, and a straightness of 1 makes all costs 0 before the threshold
        /// step.
        /// </summary>
        [Range(0f, 1f)]
        public float straightness;
        
        public float straightnessExponent = 3f;
        
        public NoiseParameters pathfinderNoisyCost;

        /// <summary>
        /// When this is not empty, the cost grid is written as a PNG to this path.
        /// </summary>
        public string debugNoiseTextureOutputPath;
        
        private int riverSegmentLength = 16;

        public float widthNoiseFrequency = 0.25f;
        
        /// <summary>
        /// Width noise adds up to maxWidth - minWidth to each tile's distance. maxWidth is also the
        /// distance at which digging stops.
        /// </summary>
        public int minWidth = 10;
        
        public int maxWidth = 20;
        
        public int maxDepth = 5;

        private PathfinderInstance _pathfinder;
        private WorldJITPathfinderGraph _pathfinderGraph;
        private float[] _cachedNoise;

        /// <summary>
        /// Both distance limits are derived once from World.Size. For example, 0.75 of a 1024-tile
        /// world is 768 tiles.
        /// </summary>
        public override WGResult Execute(WGBlackboard blackboard) {
            if (ImportHeightmapWGOperation.HeightmapImported(blackboard)) {
                return WGResult.Success();
            }
            CachePathfinderNoise();
            InitializePathfinder();
            int minDistanceBetweenRivers = (int) (minRiverDistanceFactor * World.Size);
            int minLength = (int) (minRiverLengthFactor * World.Size);
            for (int i = 0; i < ManagerBehaviour<GameParametersManager>.instance.world.riverCount; i++) {
                GenerateRiver(minDistanceBetweenRivers, minLength);
            }

            return WGResult.Success();
        }

        /// <summary>
        /// Fills _cachedNoise, one float per tile in row-major order (index = y * World.Size + x),
        /// with fractal noise. It then normalizes the grid to 0..1 by its own minimum and maximum,
        /// applies the noise exponent and the straightness factor, and optionally thresholds and
        /// masks it. The seed is the random value modulo 65535, times 256, and it offsets the noise
        /// coordinates.
        /// </summary>
        private void CachePathfinderNoise() {
            int seed = world.deterministicRandom.Next() % 65535 * 256;
            _cachedNoise = new float[World.SizeIndex];
            Parallel.For(World.Size, y => {
                int index = y * World.Size;
                for (int x = 0; x < World.Size; x++) {
                    _cachedNoise[index++] = Bfm(seed + x, seed + y);
                }
            });
            // This pass runs serially because the minimum and maximum must cover the whole grid
            // before normalizing.
            float minHeight = float.PositiveInfinity;
            float maxHeight = float.NegativeInfinity;
            for (int i = 0; i < World.SizeIndex; i++) {
                minHeight = Mathf.Min(minHeight, _cachedNoise[i]);
                maxHeight = Mathf.Max(maxHeight, _cachedNoise[i]);
            }

            float normalizationFactor = 1f / (maxHeight - minHeight);
            float straightnessFactor = 1f - Mathf.Pow(straightness, straightnessExponent);
            
            // Normalize noise array
            Parallel.For(World.Size, y => {
                int index = y * World.Size;
                for (int x = 0; x < World.Size; x++) {
                    float cost = (_cachedNoise[index] - minHeight) * normalizationFactor;
                    // Pow is skipped for an exponent of 1, since it would leave the value
                    // unchanged.
                    if (!Mathf.Approximately(pathfinderNoisyCost.exponent, 1f)) {
                        cost = Mathf.Pow(cost, pathfinderNoisyCost.exponent);
                    }

                    cost *= straightnessFactor;
                    _cachedNoise[index] = cost;
                    index++;
                }
            });

            // If threshhold is set, use that
            if (pathfinderNoiseThreshold > 0) {
                Parallel.For(World.Size, y => {
                    int index = y * World.Size;
                    for (int x = 0; x < World.Size; x++) {
                        // The comparison happens after straightness scaling. A normalized 0.6
                        // scaled by 0.875 is 0.525, which becomes 1 at a threshold of 0.5.
                        _cachedNoise[index] = _cachedNoise[index] < pathfinderNoiseThreshold ? 0 : 1;
                        index++;
                    }
                });
            }

            // If max distance is set, factor that in
            if (pathfinderMaxDistanceFromCenter > 0) {
                int worldCenterX = World.Size / 2;
                int worldCenterY = worldCenterX;
                // With World.Size 1024 and a factor of 0.85, the radius is 435.2 tiles from (512,
                // 512). Every tile farther out costs the maximum.
                float radiusLength = (0.5f * World.Size) * pathfinderMaxDistanceFromCenter;
                float radiusLengthSq = radiusLength * radiusLength;
                Parallel.For(World.Size, y => {
                    int index = y * World.Size;
                    for (int x = 0; x < World.Size; x++) {
                        if (Tile.DistanceSq(x, y, worldCenterX, worldCenterY) > radiusLengthSq) {
                            _cachedNoise[index] = 1;
                        }
                        index++;
                    }
                });
            }

            if (!string.IsNullOrEmpty(debugNoiseTextureOutputPath)) {
                SaveNoiseTexture();
            }
        }

        /// <summary>
        /// Writes cost as the red channel and destroys the texture right after encoding.
        /// </summary>
        private void SaveNoiseTexture() {
            Texture2D tex = new Texture2D(World.Size, World.Size);
            int index = 0;
            for (int x = 0; x < World.Size; x++) {
                for (int y = 0; y < World.Size; y++) {
                    tex.SetPixel(x, y, new Color(_cachedNoise[index++], 0, 0, 1));
                }
            }
                
            File.WriteAllBytes(debugNoiseTextureOutputPath, tex.EncodeToPNG());
            DestroyImmediate(tex);
        }

        /// <summary>
        /// Sums octaves of 2 * |0.5 - Perlin|, which is 0 where Perlin is 0.5 and 1 at its
        /// extremes. Each octave multiplies amplitude by persistence and frequency by lacunarity.
        /// With amplitude 1, persistence 0.5 and two octaves the sum stays near 1.5 at most, before
        /// normalization rescales it.
        /// </summary>
        private float Bfm(int x, int y) {
            float noiseValue = 0f;
            float amplitude = pathfinderNoisyCost.amplitude;
            float frequency = pathfinderNoisyCost.frequency;
            for (int i = 0; i < pathfinderNoisyCost.octaves; ++i) {
                noiseValue += amplitude * 2f * Mathf.Abs(0.5f - Mathf.PerlinNoise(x * frequency, y * frequency));
                amplitude *= pathfinderNoisyCost.persistence;
                frequency *= pathfinderNoisyCost.lacunarity;
            }

            return noiseValue;
        }

        /// <summary>
        /// The graph takes neighbours from Tile.dir8I and uses PathCost as its edge cost. A* runs
        /// with a Manhattan heuristic and int.MaxValue as its panic value.
        /// </summary>
        private void InitializePathfinder() {
            _pathfinderGraph = new WorldJITPathfinderGraph(PathCost, null, Tile.dir8I);
            PathfinderArguments args = new PathfinderArguments() {
                heuristics = new PathfinderHeuristics(Pathfinding.ManhattanHeuristic),
                options = PathfinderOptions.NONE,
                panic = int.MaxValue
            };
            _pathfinder = new PathfinderInstance(Pathfinding.astar, _pathfinderGraph, args);
        }

        /// <summary>
        /// The cost depends only on the tile being entered. For example, a cached cost of 0.42 with
        /// maxCost 1000 gives 420, and with the threshold on every step costs 0 or maxCost.
        /// </summary>
        private int PathCost(int tileFrom, int tileTo) {
            return (int) (_cachedNoise[tileTo] * maxCost);
        }

        /// <summary>
        /// The source is rated only against reserved tiles. The destination is drawn from the
        /// borders other than the one Tile.GetBorderDir returns for the source, and it is also
        /// rated by its distance to the source. If no path is found, nothing is dug or reserved.
        /// </summary>
        private void GenerateRiver(int minDistanceBetweenRivers, int minLength) {
            int source = FindRiverTile(tile => RateTile(tile, -1, minDistanceBetweenRivers, minLength), () => GetRiverTileCandidate());
            int destination = FindRiverTile(tile => RateTile(tile, source, minDistanceBetweenRivers, minLength), () => GetRiverTileCandidate(Tile.GetBorderDir(source)));
            
            Path path = _pathfinder.FindPath(source, destination);
            if (!path.wasFound) {
                return;
            }
            
            DigRiver(path.tiles);
            _reservedTiles.Add(source);
            _reservedTiles.Add(destination);
        }

        /// <summary>
        /// Draws up to findRiverTilesPanic candidates and returns the first whose score reaches 1,
        /// with Approximately covering float error. If none reaches 1, it returns the
        /// highest-scoring candidate drawn.
        /// </summary>
        private int FindRiverTile(Func<int, float> rateTile, Func<int> getTile) {
            float bestScore = float.NegativeInfinity;
            int bestTile = -1;
            for (int i = 0; i < findRiverTilesPanic; i++) {
                int tile = getTile();
                float result = rateTile(tile);
                if (Mathf.Approximately(result, 1) || result > 1) {
                    return tile;
                }

                if (result > bestScore) {
                    bestScore = result;
                    bestTile = tile;
                }
            }

            return bestTile;
        }

        /// <summary>
        /// The score starts at 1 and drops to 0.5 if any reserved tile is closer than
        /// distanceBetweenRivers. For a destination, it also loses a penalty that falls from 0.5 at
        /// the source to 0 at minRiverLength. For example, minRiverLength 768 and a distance of 384
        /// subtract 0.25, so an unreserved tile scores 0.75; invalid tiles score 0.
        /// </summary>
        private float RateTile(int tile, int riverSource, int distanceBetweenRivers, float minRiverLength) {
            if (!Tile.IsValid(tile)) {
                return 0f;
            }
            
            float score = 1f;
            int squaredDistance = distanceBetweenRivers * distanceBetweenRivers;
            if (_reservedTiles.Any(x => Tile.DistanceSq(tile, x) < squaredDistance)) {
                score = 0.5f;
            }            

            if (riverSource >= 0) {
                score -= Mathf.Lerp(0.5f, 0f, Tile.Distance(tile, riverSource) / minRiverLength);
            }
            
            return Mathf.Clamp01(score);
        }

        /// <summary>
        /// Picks at random one of the first four entries of Tile.directions other than
        /// reservedBorder, then a random tile on that border.
        /// </summary>
        private int GetRiverTileCandidate(Direction? reservedBorder = null) {
            return Tile.GetRandomTileOnBorder(Tile.directions.Take(4)
                                                    .Where(x => !reservedBorder.HasValue || x != reservedBorder.GetValueOrDefault())
                                                    .ToList().RandomItem(true), true, World.Size / 16);
        }

        /// <summary>
        /// Splits the path into segments of riverSegmentLength tiles. Then, for every world tile,
        /// it finds the nearest segment, widens the river with Perlin noise and lowers edge heights
        /// within maxWidth. Every tile is tested against every segment, so the cost grows with
        /// world area times segment count.
        /// </summary>
        private void DigRiver(List<int> tiles) {
            List<Segment> segments = new List<Segment>();
            // Consecutive segments share their end tile. Segments are added under a lock, in no fixed
            // order, and then sorted along the river: DistanceToClosestSegment keeps the first of
            // equally close segments (at a shared end tile), whose side picks the bank's noise.
            Parallel.For(Mathf.CeilToInt((float) tiles.Count / riverSegmentLength), i => {
                int segmentStart = i * riverSegmentLength;
                // Segment ends are clamped to the last path tile. A 40-tile path gives ceil(40 /
                // 16) = 3 segments: 0-16, 16-32 and 32-39.
                int segmentEnd = Mathf.Min(segmentStart + riverSegmentLength, tiles.Count - 1);
                int startIndex = tiles[segmentStart];
                int endIndex = tiles[segmentEnd];
                Tile.GetCoordinates(startIndex, out int x1, out int y1);
                Tile.GetCoordinates(endIndex, out int x2, out int y2);
                Vector2 p = new Vector2(x1, y1);
                Vector2 q = new Vector2(x2, y2);
                Segment seg = new Segment() {
                    p = p,
                    q = q,
                    minIndex = segmentStart,
                    maxIndex = segmentEnd
                };
                lock (segments) {
                    segments.Add(seg);
                }
            });
            segments.Sort((a, b) => a.minIndex.CompareTo(b.minIndex));

            int widthRange = maxWidth - minWidth;
            WorldHeight worldHeight = world.height;
            Parallel.For(World.Size, y => {
                int index = y * World.Size;
                for (int x = 0; x < World.Size; x++) {
                    float distance = DistanceToClosestSegment(index, segments, out int closestIndex, out float side);
                    // Noise is sampled by path index, so the width changes smoothly along the
                    // river. side selects the x or y axis of the Perlin noise, so each bank varies
                    // on its own.
                    float freq = closestIndex * widthNoiseFrequency;
                    float noise = side > 0 ? Mathf.PerlinNoise(freq, 0f) : Mathf.PerlinNoise(0f, freq);
                    // Adding noise pushes a tile outward, which narrows the river there by up to
                    // widthRange.
                    distance += noise * widthRange;

                    if (distance < maxWidth) {
                        int edge = TileEdge.GetIndex(Tile.GetCoordinates(index));
                        // Depth runs from 1 + maxDepth at distance 0 down toward 1 at maxWidth.
                        // For example, maxWidth 20, maxDepth 5 and distance 8 give 1 + 0.6 * 5 =
                        // 4, so the height becomes 8.
                        byte depth = (byte) Mathf.RoundToInt(1f + (1f - distance / maxWidth) * maxDepth);
                        int terrainHeight = 12 - depth;
                        
                        // The read, minimum and write happen under one lock, so parallel rows
                        // cannot interleave on an edge. Taking the minimum only ever lowers
                        // terrain, which keeps the deeper result where rivers overlap.
                        lock (worldHeight) {
                            byte currentTerrainHeight = worldHeight.GetEdgeHeight(edge);
                            byte newTerrainHeight = (byte) Mathf.Min(terrainHeight, currentTerrainHeight);
                            worldHeight.SetEdgeHeight(edge, newTerrainHeight);
                        }
                    }

                    index++;
                }
            });
        }

        /// <summary>
        /// Projects the tile onto each segment, clamping t to 0..1 so that a point beyond an end
        /// measures to that end. It returns the smallest distance along with the path index and
        /// side at that projection. With no segments, as for an empty path, it returns positive
        /// infinity, and DigRiver leaves every tile untouched.
        /// </summary>
        private float DistanceToClosestSegment(int i, List<Segment> segments, out int closestIndex, out float side) {
            closestIndex = -1;
            side = 0f;
            Tile.GetCoordinates(i, out int x, out int y);
            Vector2 p = new Vector2(x, y);
            float bestDistance = float.PositiveInfinity;
            foreach (Segment seg in segments) {
                Vector2 v = seg.p;
                Vector2 w = seg.q;
                Vector2 dir = w - v;
                float lengthSq = dir.sqrMagnitude;
                float t = Mathf.Clamp01(Vector2.Dot(p - v, dir) / lengthSq);
                Vector2 proj = v + t * dir;
                float dist = (p - proj).magnitude;
                if (dist < bestDistance) {
                    bestDistance = dist;
                    closestIndex = seg.GetIndex(t);
                    side = seg.GetSide(p);
                }
            }

            return bestDistance;
        }

    }
}

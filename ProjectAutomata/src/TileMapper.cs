/*
 * Assigns every tile to a region in three stages. Land tiles go to the nearest center of their own
 * group, measured from noise-shifted coordinates. Water blobs are assigned either whole, by
 * majority vote within the enclosing land group, or tile by tile across all groups. Regions split
 * into several pieces then keep their largest piece and hand the rest to the neighbour they touch
 * most.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class TileMapper
    {
        /// <summary>
        /// A water blob is mapped tile by tile only if it touches the world edge and has at least
        /// this many tiles; every other water blob is treated as a lake.
        /// </summary>
        private const int LAKE_THRESHOLD = 3000;

        public TileMapper(float borderNoiseAmplitude, float borderNoiseFrequency)
        {
            this.borderNoiseAmplitude = borderNoiseAmplitude;
            this.borderNoiseFrequency = borderNoiseFrequency;
        }

        public float borderNoiseAmplitude { get; }

        public float borderNoiseFrequency { get; }

        public void DoMapTiles(IEnumerable<RegionGroup> regionGroups, BlobLabeler<BlobType> blobs)
        {
            // Each call writes only to the regions of its own group, so groups are mapped
            // independently.
            Parallel.ForEach(regionGroups, MapLandTiles);
            foreach (TileBlob<BlobType> lakeBlob in blobs.GetBlobs(BlobType.Water))
            {
                // big lake touching world edges (the ocean)
                if (!lakeBlob.touchesWorldBoundaries || lakeBlob.tiles.Count < LAKE_THRESHOLD)
                    MapLakeTiles(lakeBlob, regionGroups);
                else
                    MapRiverTiles(lakeBlob, regionGroups);
            }

            // Runs last, when every tile already has a region to label by.
            MergeIsolatedBlobs(regionGroups);
        }

        private void MapLandTiles(RegionGroup group)
        {
            foreach (int tile in group.tiles)
            {
                Int2 pNoise = GetCoordsPerlin(tile);
                WGRegionData closestRegion = group.FindClosestRegion(pNoise);
                closestRegion.AddLandTile(tile);
            }
        }

        /// <summary>
        /// Each lake tile votes for the nearest region of the first land group on the lake's
        /// contour, and the whole lake goes to the winner. The running maximum means a tie goes to
        /// the region that reached that count first: votes A, B, A give A.
        /// </summary>
        private void MapLakeTiles(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups)
        {
            RegionGroup mainGroup = FindEnclosingGroup(blob, regionGroups);
            IDictionary<WGRegionData, int> regionVotes = new Dictionary<WGRegionData, int>();
            int maxVotes = int.MinValue;
            WGRegionData closestRegionForLake = null;
            foreach (int tile in blob.tiles)
            {
                Int2 pNoise = GetCoordsPerlin(tile);
                WGRegionData closestRegion = mainGroup.FindClosestRegion(pNoise);

                if (!regionVotes.TryGetValue(closestRegion, out int votes))
                    votes = 0;

                regionVotes[closestRegion] = ++votes;

                if (votes > maxVotes)
                {
                    maxVotes = votes;
                    closestRegionForLake = closestRegion;
                }
            }

            foreach (int tile in blob.tiles) closestRegionForLake.AddWaterTile(tile);
        }

        /// <summary>
        /// For each tile, takes the nearest region of every group, keeps the two closest, then
        /// picks the lower landTileCount + (World.Size / 2) × distance. On a 512 world, a region 10
        /// away with 20000 land tiles scores 22560, and one 30 away with 10000 scores 17680, so the
        /// second wins.
        /// </summary>
        private void MapRiverTiles(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups)
        {
            foreach (int tile in blob.tiles)
            {
                Int2 pNoise = GetCoordsPerlin(tile);
                WGRegionData closestRegion = regionGroups.Select(group => group.FindClosestRegion(pNoise))
                    .OrderBy(region => DistanceMetrics.Euclidean(region.center, pNoise)).Take(2)
                    .OrderBy(region => region.landTileCount + World.Size / 2 *
                                       DistanceMetrics.Euclidean(region.center, pNoise))
                    .First();

                closestRegion.AddWaterTile(tile);
            }
        }

        /// <summary>
        /// 2 × noise − 1 maps Unity's Perlin value to roughly −1..1. The x shift depends only on
        /// the row and the y shift only on the column. The cast truncates, so amplitude 10 and
        /// noise 0.8 shift by 6 tiles. Results can fall outside the world; they are used only for
        /// distances.
        /// </summary>
        private Int2 GetCoordsPerlin(int tile)
        {
            Int2 p = Tile.GetCoordinates(tile);
            float rgY = 2f * Mathf.PerlinNoise(0f, p.y * borderNoiseFrequency) - 1;
            float rgX = 2f * Mathf.PerlinNoise(p.x * borderNoiseFrequency, 0f) - 1;
            int x = p.x + (int) (rgY * borderNoiseAmplitude);
            int y = p.y + (int) (rgX * borderNoiseAmplitude);
            return new Int2(x, y);
        }

        /// <summary>
        /// Returns the group of the first Land contour tile that belongs to any group, or null if
        /// none does.
        /// </summary>
        private RegionGroup FindEnclosingGroup(TileBlob<BlobType> blob, IEnumerable<RegionGroup> regionGroups)
        {
            RegionGroup mainGroup = null;
            foreach (int tile in blob.contour[BlobType.Land])
                if ((mainGroup = GetGroupByTile(tile, regionGroups)) != null)
                    return mainGroup;

            return mainGroup;
        }

        private RegionGroup GetGroupByTile(int tile, IEnumerable<RegionGroup> regionGroups) =>
            regionGroups.FirstOrDefault(group => group.tiles.Contains(tile));

        /// <summary>
        /// Builds a tile-to-region map and labels 4-connected blobs by region. Only tiles changes
        /// here; landTiles and waterTiles keep what MapLandTiles and the water mapping recorded.
        /// </summary>
        private static void MergeIsolatedBlobs(IEnumerable<RegionGroup> regionGroups)
        {
            IDictionary<int, WGRegionData> regionsByTile = new Dictionary<int, WGRegionData>(World.SizeIndex);
            foreach (RegionGroup group in regionGroups)
            foreach (WGRegionData region in group.regions)
            foreach (int tile in region.tiles)
                regionsByTile[tile] = region;

            var blobs = new BlobLabeler<WGRegionData>(World.Size, Tile.dir4);
            blobs.DoLabel(tile =>
            {
                if (!regionsByTile.TryGetValue(tile, out WGRegionData ret))
                {
                    Debug.LogError($"Found tile {tile} with no region assigned.");
                    return null;
                }

                return ret;
            }, (r1, r2) => r1 == r2);

            foreach (RegionGroup group in regionGroups)
            foreach (WGRegionData region in group.regions)
            {
                // A single blob means the region is already contiguous.
                if (blobs.GetBlobCount(region) == 1) continue;
                IEnumerable<TileBlob<WGRegionData>> orderedBlobs =
                    blobs.GetBlobs(region).OrderByDescending(blob => blob.tiles.Count).Skip(1);
                foreach (TileBlob<WGRegionData> blob in orderedBlobs)
                {
                    // remove tile from current region
                    foreach (int tile in blob.tiles)
                        region.RemoveTile(tile);

                    // find new owner
                    int maxContour = int.MinValue;
                    // The neighbour with the most recorded contour tiles takes the piece; the
                    // strict comparison keeps the first one enumerated on ties.
                    WGRegionData neighbour = null;
                    foreach (var kvp in blob.contour)
                    {
                        WGRegionData neighbourRegion = kvp.Key;
                        ICollection<int> contours = kvp.Value;
                        if (contours.Count > maxContour)
                        {
                            maxContour = contours.Count;
                            neighbour = neighbourRegion;
                        }
                    }

                    // assign the blob to the new owner
                    foreach (int tile in blob.tiles) neighbour.AddTile(tile);
                }
            }
        }
    }
}

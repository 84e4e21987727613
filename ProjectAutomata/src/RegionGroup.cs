/*
 * Holds one connected land area. Its tiles are copied into a HashSet, so duplicates collapse. It
 * also keeps the region centers placed inside it.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class RegionGroup
    {
        private readonly ICollection<int> _tiles;
        private readonly ICollection<WGRegionData> _regions = new List<WGRegionData>();

        public RegionGroup(IEnumerable<int> tiles)
        {
            _tiles = new HashSet<int>(tiles);
        }

        public ICollection<int> tiles => _tiles;

        public ICollection<WGRegionData> regions => _regions;

        /// <summary>
        /// Nearest region by squared Euclidean distance; ties keep the earlier region, and it
        /// returns null when the group has no regions.
        /// </summary>
        public WGRegionData FindClosestRegion(Int2 p)
        {
            WGRegionData closestRegion = null;
            float minDistance = float.PositiveInfinity;
            foreach (WGRegionData region in _regions)
            {
                float distance = DistanceMetrics.EuclideanSquared(p, region.center);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestRegion = region;
                }
            }

            return closestRegion;
        }
    }
}

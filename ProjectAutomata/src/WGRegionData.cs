/*
 * Holds one region's center and tiles. tiles is the full set, while landTiles and waterTiles
 * record which tiles arrived through AddLandTile or AddWaterTile. borders and borderTiles are
 * filled by GenerateBorders through RegionBorderGenerator.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class WGRegionData
    {
        public HashSet<int> tiles { get; } = new HashSet<int>();

        public HashSet<int> landTiles { get; } = new HashSet<int>();

        public HashSet<int> waterTiles { get; } = new HashSet<int>();

        public List<RegionBorder> borders { get; } = new List<RegionBorder>();

        public List<int> borderTiles { get; } = new List<int>();

        public WGRegionData(Int2 center)
        {
            this.center = center;
        }

        public Int2 center { get; private set; }

        public int tileCount => tiles.Count;

        public int landTileCount => landTiles.Count;

        public int waterTileCount => waterTiles.Count;

        /// <summary>
        /// Touches only tiles, so the land and water sets are left as they were.
        /// </summary>
        public void AddTile(int tile)
        {
            tiles.Add(tile);
        }

        /// <summary>
        /// Removes from tiles only; landTiles and waterTiles still hold the tile.
        /// </summary>
        public void RemoveTile(int tile)
        {
            tiles.Remove(tile);
        }

        public void AddLandTile(int tile)
        {
            AddTile(tile);
            landTiles.Add(tile);
        }

        public void AddWaterTile(int tile)
        {
            AddTile(tile);
            waterTiles.Add(tile);
        }

        public bool Contains(int tile)
        {
            return tiles.Contains(tile);
        }

        /// <summary>
        /// Resets the center to zero along with every collection, leaving the object as if freshly
        /// built at the origin.
        /// </summary>
        public void Clear()
        {
            center = Int2.zero;
            tiles.Clear();
            landTiles.Clear();
            waterTiles.Clear();
            borders.Clear();
            borderTiles.Clear();
        }

        public void GenerateBorders(float borderThickness)
        {
            RegionBorderGenerator.GenerateBordersForRegion(this, borderThickness);
        }
    }
}

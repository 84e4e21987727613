namespace ProjectAutomata {
    /// <summary>
    /// The biome of every tile, indexed like tiles.
    /// </summary>
    public class WorldBiomes : WorldComponent {
        [System.NonSerialized] public Biome[] biomes;

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            biomes = new Biome[World.SizeIndex];
        }

        public Biome GetBiome(int tile) {
            return biomes[tile];
        }

        /// <summary>
        /// The biomes of one mesh region, REGION_SIZE squared, row-major.
        /// </summary>
        public Biome[] GetRegionBiomes(int rx, int ry) {
            return GetRegionBiomes(rx, ry, new Biome[World.REGION_SIZE_BY_2]);
        }

        /// <summary>
        /// Fills the first REGION_SIZE squared entries of the given array and returns it.
        /// </summary>
        public Biome[] GetRegionBiomes(int rx, int ry, Biome[] regionBiomes) {
            int x0 = rx * World.REGION_SIZE, y0 = ry * World.REGION_SIZE;
            for (int y = 0; y < World.REGION_SIZE; y++) {
                for (int x = 0; x < World.REGION_SIZE; x++)
                    regionBiomes[x + y * World.REGION_SIZE] = biomes[Tile.GetIndex(x0 + x, y0 + y)];
            }

            return regionBiomes;
        }
    }
}

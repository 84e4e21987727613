/*
 * Builds a base heightmap from three simplex-noise layers (lakes, mountains and hills) and writes
 * it into the world with every tile set to grass, unless a heightmap was imported earlier.
 * Execute(blackboard) hands the world's deterministic random to Execute(Random), which draws one
 * seed and builds the features around two closures that capture it. Every tile starts at height
 * 12. Features are tried in the order lakes, mountains, hills, and the first one giving a nonzero
 * shaped height sets the tile to 12 plus that height. The work is split across Parallel.For by x
 * column.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Base Land")]
    public class BaseLandWGOperation : WGOperation
    {
        [Serializable]
        public class FeatureParameters : NoiseParameters
        {
            [Range(0.0f, 1.0f)] public float threshold;
            [Range(1f, 3f)] public float terrace = 1f;
        }

        [Serializable]
        public class TerrainFeature
        {
            public FeatureParameters featureParameters { get; }
            public delegate int GetHeightDelegate(int x, int y, TerrainFeature feature);

            public GetHeightDelegate getHeight { get; }

            public float normalizeCoefficient;

            public TerrainFeature(FeatureParameters featureParameters, GetHeightDelegate getHeight)
            {
                this.featureParameters = featureParameters;
                this.getHeight = getHeight;
                // Stretches the part of the noise range above the threshold back to 0..1. For
                // example, a threshold of 0.6 gives 1 / 0.4 = 2.5, so a sample of 1.0 becomes 0.4
                // * 2.5 = 1 before amplitude is applied.
                normalizeCoefficient = 1f / (1f - this.featureParameters.threshold);
            }

            public float GetNoise(int x, int y)
            {
                // All features share the one static noise source, and callers shift x by the seed.
                return _simplex.Get(x, y, featureParameters.frequency, featureParameters.octaves, featureParameters.lacunarity,
                    featureParameters.persistence);
            }
        }

        [FormerlySerializedAs("hills")]
        public FeatureParameters hillsFeature;

        [FormerlySerializedAs("mountains")]
        public FeatureParameters mountainsFeature;

        [FormerlySerializedAs("lakes")]
        public FeatureParameters lakesFeature;

        private TerrainFeature[] _features;

        /// <summary>
        /// random.Next excludes its upper bound, so the seed lies in [-0x100000, 0x100000).
        /// </summary>
        private const int SIMPLEX_MAX_SEED = 0x100000;
        private static readonly SimplexHeightMap _simplex = new SimplexHeightMap();

        public override WGResult Execute(WGBlackboard blackboard)
        {
            if (ImportHeightmapWGOperation.HeightmapImported(blackboard))
            {
                return WGResult.Success();
            }
            
            var heightData = Execute(world.deterministicRandom);

            for (var i = 0; i < heightData.Length; i++)
            {
                World.Height.SetHeightTile(i, heightData[i]);
                World.Biomes.biomes[i] = Biome.GRASS;
            }

            return WGResult.Success();
        }

        public byte[] Execute(System.Random random)
        {
            var heightData = new byte[World.SizeIndex];

            // The seed only offsets x, so different seeds read different horizontal stretches of
            // the same noise field.
            var simplexSeed = random.Next(-SIMPLEX_MAX_SEED, SIMPLEX_MAX_SEED);

            TerrainFeature.GetHeightDelegate waterFunc =
                (x, y, f) =>
                {
                    var sample = f.GetNoise(simplexSeed + x, y);

                    // Samples below the threshold give 0, which lets the next feature decide the
                    // tile.
                    if (sample < f.featureParameters.threshold)
                        return 0;

                    var height = sample - f.featureParameters.threshold;
                    height *= f.featureParameters.amplitude * f.normalizeCoefficient;

                    // The scaled excess is negated so lakes dig below base level. For example,
                    // with threshold 0.5, amplitude 4 and sample 0.75: the coefficient is 2, so
                    // 0.25 * 4 * 2 = 2 becomes -2.
                    return Mathf.FloorToInt(-1f * height);
                };

            TerrainFeature.GetHeightDelegate landFunc =
                (x, y, f) =>
                {
                    var sample = f.GetNoise(simplexSeed + x, y);
                    
                    if (sample < f.featureParameters.threshold)
                        return 0;

                    // With threshold 0.5, amplitude 6 and sample 0.8: 0.3 * 6 * 2 = 3.6 floors to
                    // 3.
                    return Mathf.FloorToInt(Mathf.Max((sample - f.featureParameters.threshold) *
                                                      (f.featureParameters.amplitude * f.normalizeCoefficient), 0f));
                };

            // The order is the priority: a nonzero lake depth hides any mountain or hill at that
            // tile.
            _features = new TerrainFeature[3]
            {
                new TerrainFeature(lakesFeature, waterFunc),
                new TerrainFeature(mountainsFeature, landFunc),
                new TerrainFeature(hillsFeature, landFunc)
            };

            Parallel.For(World.Size, x =>
            {
                for (var y = 0; y < World.Size; y++)
                {
                    var current = Tile.GetIndex(x, y);
                    heightData[current] = 12;
                    foreach (var feature in _features)
                    {
                        var height = feature.getHeight.Invoke(x,y, feature);

                        // The exponent acts on the magnitude and the sign is put back, so -2 with
                        // exponent 2 becomes -4.
                        height = Mathf.RoundToInt(Mathf.Sign(height) *
                                                  Mathf.Pow(Mathf.Abs(height), feature.featureParameters.exponent));
                        // Snaps the height to a multiple of terrace. For example, height 8 with
                        // terrace 3 gives 8 / 3 ≈ 2.67, which rounds to 3, giving 9. A terrace of
                        // 1 leaves the height unchanged.
                        height = Mathf.RoundToInt(Mathf.RoundToInt(height / feature.featureParameters.terrace) *
                                                  feature.featureParameters.terrace);
                        // A height that shaping rounds to zero counts as no feature, so the next
                        // layer is tried.
                        if (height != 0)
                        {
                            heightData[current] = (byte) (12 + height);
                            break;
                        }
                    }
                }
            });

            return heightData;
        }
    }
}

/*
 * Scatters resource nodes over the map during world generation, one tile index at a time, drawing
 * from the world's deterministic random source. A tile whose biome has configured items gets a
 * resource with a chance equal to that biome's total frequency. Any other tile must first pass a
 * defaultChance roll and then picks from defaultBiomeItems by weight. At most one node is created
 * per tile.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata {
    [UnityEngine.CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Populate Biomes")]
    public class PopulateBiomesWGOperation : WGOperation {
        [UnityEngine.Range(0, 1)] public float defaultChance = 0.2f;

        public List<BiomeItems> biomeItems;
        public BiomeItems defaultBiomeItems;

        public override WGResult Execute(WGBlackboard blackboard) {
            var biomeItemByBiome = new Dictionary<Biome, BiomeItems>();

            // A biome listed twice keeps its last entry.
            foreach (BiomeItems item in biomeItems) {
                biomeItemByBiome[item.biome] = item;
            }

            var rng = world.deterministicRandom;

            for (int y = 0; y < World.SizeIndex; y++) {
                Biome biome = world.biomes.biomes[y];

                if (!biomeItemByBiome.TryGetValue(biome, out BiomeItems items)) {
                    if (rng.NextDouble() > defaultChance) continue;
                    
                    // Weighted pick: with chances 0.2 and 0.3 and a draw of 0.7, v starts at 0.35,
                    // drops to 0.15 and then to -0.15, so the second resource is created.
                    float v = (float) rng.NextDouble() * defaultBiomeItems.totalResourceFrequency;

                    foreach (ResourceFrequency resourceFrequency in defaultBiomeItems.resources) {
                        v -= resourceFrequency.chance;

                        if (UnityEngine.Mathf.Approximately(v, 0) || v < 0) {
                            ResourceNode.Create(resourceFrequency.resource, y);
                            break;
                        }
                    }
                }
                else {
                    // A draw at or above the total places nothing; otherwise chances are added
                    // until the sum exceeds the total. With chances 0.2 and 0.3 (total 0.5), a
                    // draw of 0.4 picks the first resource and a draw of 0.1 picks the second.
                    double chance = rng.NextDouble();

                    if (!(chance < items.totalResourceFrequency)) continue;
                    
                    foreach (ResourceFrequency resourceFrequency in items.resources) {
                        chance += resourceFrequency.chance;

                        if (!(chance > items.totalResourceFrequency)) continue;

                        ResourceNode.Create(resourceFrequency.resource, y);
                        break;
                    }
                }
            }

            return WGResult.Success();
        }

        [System.Serializable]
        public class BiomeItems {
            public Biome biome;
            public List<ResourceFrequency> resources;

            /// <summary>
            /// Negative infinity marks the sum as not yet computed; once a non-negative sum is
            /// cached it is never recomputed, even if resources change.
            /// </summary>
            private float _totalResourceFrequency = float.NegativeInfinity;
            public float totalResourceFrequency {
                get {
                    if (_totalResourceFrequency < 0) {
                        _totalResourceFrequency = resources.Sum(x => x.chance);
                    }

                    return _totalResourceFrequency;
                }
            }
        }

        [System.Serializable]
        public struct ResourceFrequency {
            [GameDataObjectProperty(typeof(ResourceNode))]
            public ResourceNode resource;

            [UnityEngine.Range(0, 1)] public float chance;
        }
    }
}

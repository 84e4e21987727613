/*
 * Picks a headquarters model by the headquarters' visuals config index, which is used as the
 * variation seed. It falls back to a local array of default models when the theme supplies none.
 * GetAllVisualizations yields one model per HeadquartersVisualsConfig asset, so each config's
 * index maps to a model.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    public class HQVisuals : BuildingVisuals {
        public Headquarters headquarters => _headquarters.Get(this);

        public GameObject[] defaultVisuals;

        public override GameObject GetReplacementVisualization(Building prefab, int seed) {
            var visualizationPrefab = base.GetReplacementVisualization(prefab, seed);
            if (visualizationPrefab) {
                return visualizationPrefab;
            }
            
            // The seed is clamped into the array, so seed 5 with 3 defaults picks index 2, and a
            // negative seed picks index 0.
            return defaultVisuals[Mathf.Clamp(seed, 0, defaultVisuals.Length - 1)];
        }

        protected override int GetVariationSeed() {
            // Without a visuals type, the seed is 0, the first variation.
            if (!headquarters.visualsType) {
                return 0;
            }
            return headquarters.visualsType.visualizationIndex;
        }

        public override List<GameObject> GetAllVisualizations(List<GameObject> preAlloc = null) {
            ListPool<GameObject>.GetIfNull(ref preAlloc);

            var headquartersVisuals = GameData.instance.GetAssets<HeadquartersVisualsConfig>();
            foreach (var visualsConfig in headquartersVisuals) {
                // Adds one entry per config, in asset order, so models that share an index appear
                // more than once.
                preAlloc.Add(GetReplacementVisualization(building.prefab, visualsConfig.visualizationIndex));
            }
            // The pooled asset list goes back to the pool once it is read; the returned list is
            // the caller's.
            ListPool<HeadquartersVisualsConfig>.Return(headquartersVisuals);
            
            return preAlloc;
        }

        private LazyComponentRef<Headquarters> _headquarters;
    }
}

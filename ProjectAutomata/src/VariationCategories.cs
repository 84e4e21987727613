/*
 * VisualizationGroup assets list models for a target object, along with the themes they apply to,
 * an optional category and a fallback flag. Theme reads these groups to fill VisualizationProvider
 * instances. A provider keeps models in registration order, in one uncategorized list and in
 * per-category lists. It picks a model by taking the absolute seed modulo the list size.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameGameDataObject(gameDataType = "variationCategories")]
    [CreateAssetMenu(menuName = "Rise of Industry/Category/Variation Category")]
    public class VariationCategory : DataCategory {
        
    }

    [CreateAssetMenu(menuName = "Rise of Industry/Themes/Visualization Group")]
    public class VisualizationGroup : ScriptableObject {
        /// <summary>
        /// When set, Theme also registers this group for themes it doesn't list, but only where the
        /// target and category have no models yet.
        /// </summary>
        public bool fallback;
        public Object target;
        [GameDataObjectProperty(typeof(Theme))]
        public List<Theme> themes;
        [GameDataObjectProperty(typeof(VariationCategory))]
        public VariationCategory category;
        public List<GameObject> visualizations;
    }

    public class VisualizationProvider : IVariationProvider<GameObject> {
        public void RegisterVisualization(GameObject visualization, VariationCategory category = null) {
            // Duplicates are stored again, so registering a model twice doubles its share of
            // seeds.
            if (category == null) {
                _uncategorizedVisualizations.Add(visualization);
            } else {
                _visualizationsByCategory.GetSafe(category).Add(visualization);
            }
        }
        
        public void RegisterVisualizations(List<GameObject> visualizations, VariationCategory category = null) {
            foreach (var visualization in visualizations) {
                RegisterVisualization(visualization, category);
            }
        }

        public bool HasVisualizations(VariationCategory category = null) {
            // The uncategorized list is checked by count. A category is checked by key presence,
            // and its key only appears once a model has been registered in it.
            if (!category) {
                return _uncategorizedVisualizations.Count > 0;
            }
            return _visualizationsByCategory.ContainsKey(category);
        }
        
        public List<GameObject> GetAllVisualizations(List<GameObject> preAlloc = null) {
            ListPool<GameObject>.GetIfNull(ref preAlloc);
            
            // Uncategorized models come first, then each category's models in dictionary order,
            // with duplicates kept.
            foreach (var visualization in _uncategorizedVisualizations) {
                preAlloc.Add(visualization);
            }
            foreach (var visualizations in _visualizationsByCategory.Values) {
                foreach (var visualization in visualizations) {
                    preAlloc.Add(visualization);
                }
            }
            return preAlloc;
        }

        public GameObject GetVariation(int seed = 0, VariationCategory category = null) {
            List<GameObject> visualizationsList;
            if (category) {
                // An unknown category yields null rather than falling back to the uncategorized
                // list.
                if (!_visualizationsByCategory.TryGetValue(category, out visualizationsList)) {
                    return null;
                }
            } else {
                visualizationsList = _uncategorizedVisualizations;
            }

            if (visualizationsList.Count == 0) {
                return null;
            }

            // Negative seeds are folded in: seed -7 with 3 models gives 7 % 3 = 1.
            var index = Mathf.Abs(seed) % visualizationsList.Count;
            return visualizationsList[index];
        }

        private List<GameObject> _uncategorizedVisualizations = new List<GameObject>();
        private Dictionary<VariationCategory, List<GameObject>> _visualizationsByCategory = new Dictionary<VariationCategory, List<GameObject>>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RandomInt(int seed) {
            // One linear step with wraparound allowed, then the sign bit cleared: seed 0 gives
            // 2531011, and seed 1 gives 2745024.
            return unchecked(214013 * seed + 2531011) & 0x7fffffff;
        }
    }
}

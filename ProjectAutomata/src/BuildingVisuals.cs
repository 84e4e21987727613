/*
 * Chooses and instantiates a building's model from the active theme, both for placed buildings and
 * for placement previews. A preview clears its model reference and works from the prefab passed
 * in. A created building works from its own prefab. Both paths run UpdateVisualization and then
 * UpdateHighlight. UpdateVisualization asks the theme's visualization provider for a variation
 * picked by GetVariationSeed, and swaps the child instance only when a model is found. It then
 * notifies the IVisualizationChangedListener components gathered in Awake. Icons and header images
 * come from the current model when it supplies them, and otherwise from the building's own fields.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingVisuals : BuildingBehaviour, IBuildingCreatedCallbackReceiver, IVisuals,
        IBuildingConstructionBarIconImageProvider, IBuildingPanelHeaderImageProvider {
        public override bool removeOnPreview => false;


        /// <summary>
        /// The current model instance, a child of this object. UpdateVisualization replaces and
        /// destroys it, and InitializeVisualization can assign it in the editor.
        /// </summary>
        public GameObject visualization;

        public GameObject visualizationInstance => visualization;

        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null) {
            base.InitializeAsPreview(prefab, replaceMaterial);

            var prefabBuilding = prefab.GetComponent<Building>();
            
            // With the reference dropped, UpdateVisualization instantiates a new model without
            // destroying the child the field pointed to. If the theme yields no model, listeners
            // receive null.
            visualization = null;
            
            UpdateVisualization(prefabBuilding);
            UpdateHighlight(prefabBuilding);
        }

        public void OnCreated(Building building) {
            // Uses this component's own building prefab, not the argument, to pick the model and
            // the highlight colors.
            UpdateVisualization(this.building.prefab);
            UpdateHighlight(this.building.prefab);
        }

        /// <summary>
        /// Does nothing when no theme is active, when the theme doesn't override highlights, or
        /// when the prefab is on the theme's blacklist.
        /// </summary>
        private void UpdateHighlight(Building prefab) {
            var theme = ThemeManager.instance.theme;
            if (!theme) {
                return;
            }

            var overrides = theme.highlightOverrides;
            if (!overrides.overrideHighlightColor || overrides.IsBlacklisted(prefab)) {
                return;
            }

            var tileHighlight = GetComponent<TileHighlight>();
            if (tileHighlight) {
                tileHighlight.highlightColor = overrides.highlightColor;
                tileHighlight.highlightOutline = overrides.highlightColorOutline;
            }

            var highlightedObject = GetComponent<HighlightedObject>();
            if (highlightedObject) {
                // HighlightedObject gets the outline color, while TileHighlight gets both the area
                // color and the outline color.
                highlightedObject.highlightColor = overrides.highlightColorOutline;
            }
        }

        private void UpdateVisualization(Building prefab) {
            // The base seed is 0, so the provider returns the first uncategorized model. HQVisuals
            // supplies a real index instead.
            var visualizationPrefab = GetReplacementVisualization(prefab, GetVariationSeed());
            // When no model is found, the existing instance stays and listeners are told about it
            // again.
            if (visualizationPrefab) {
                if (visualization) {
                    Destroy(visualization);
                }
                
                visualization = Instantiate(visualizationPrefab, transform);
            }
            
            foreach (var visualsChangedListener in _visualsChangedListeners) {
                visualsChangedListener.OnVisualizationChanged(visualization);
            }
        }
        
        public void RebuildVisualization() {
            // Skipped when the building has no prefab. Highlight colors are not reapplied here.
            if (building.prefab) {
                UpdateVisualization(building.prefab);
            }
        }
        
        public virtual GameObject GetReplacementVisualization(Building prefab, int seed) {
            // Returns null when the theme has no provider for the prefab or its GameObject, or
            // when the provider has no models.
            return ThemeManager.instance.theme.GetVisualizationProvider(prefab)?.GetVariation(seed);
        }

        public virtual List<GameObject> GetAllVisualizations(List<GameObject> preAlloc = null) {
            // Appends every model registered for the building's prefab, across all categories, to
            // preAlloc or to a pooled list. Returns null when no provider exists.
            return ThemeManager.instance.theme.GetVisualizationProvider(building.prefab)?.GetAllVisualizations(preAlloc);
        }
        
        protected virtual int GetVariationSeed() {
            return 0;
        }

        public Sprite GetIcon() {
            // Without an instance it asks for the look directly, using the building's prefab when
            // it has one.
            var visualization = this.visualization ? this.visualization : GetReplacementVisualization(building.prefab ? building.prefab : building, GetVariationSeed());
            // A model's own icon provider wins. When it is absent or returns null,
            // constructionBarIcon is used.
            return (visualization ? visualization.GetComponent<IBuildingConstructionBarIconImageProvider>()?.GetIcon() : null) ?? building.constructionBarIcon;
        }

        public Sprite GetHeaderImage() {
            // Only an existing instance is consulted, never the theme. Without one, the building's
            // buildingPanelHeaderImage is returned.
            return visualization?.GetComponent<IBuildingPanelHeaderImageProvider>()?.GetHeaderImage() ?? building.buildingPanelHeaderImage;
        }

        /// <summary>
        /// Filled once in Awake, so listener components added later are not notified.
        /// </summary>
        private List<IVisualizationChangedListener> _visualsChangedListeners = new List<IVisualizationChangedListener>();
        
        private void Awake() {
            GetComponents(_visualsChangedListeners);
        }

        [ContextMenu("Initialize Visualization")]
        private void InitializeVisualization() {
            foreach (Transform child in transform) {
                if (child.GetComponentsInChildren<Renderer>().Length > 0) {
                    visualization = child.gameObject;
                    return;
                }
            }
        }
    }
}

/*
 * Builds a resource node GameObject through the base Construct. In LoadData it attaches a
 * highlight component and a tooltip showing displayName, then links the node to its product.
 */
using ProjectAutomata.ContentCreationModels;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ResourceNode)), CCMValidationSkip]
    public class CCResourceNodeModel : CCGameObjectEntityModel<ResourceNode>
    {
        public string     displayName;
        /// <summary>
        /// Initial values such as demolishCost 100 or maxDensity 15 are what a JSON entry gets when
        /// it omits that key.
        /// </summary>
        public bool       canBeDemolished      = true;
        public bool       canBeConstructed;
        public float      randomizePositionMargin;
        public double     demolishCost         = 100;
        public double     constructCost;
        public bool       objectLabelAsRootNode = true;
        public bool       randomizeRotation     = true;
        public bool       blockTile             = true;
        public bool       canSpawnInLand        = true;
        public bool       canSpawnInWater       = false;
        public bool       flattenTerrain        = true;
        public float      frequency             = 2f;
        public int        minDensity            = 3;
        public int        maxDensity            = 15;
        public string     product;
        public string[]   rootNodeVisualizations;

        public bool needsSpaceAround = true;
        public string[] visualVariations;
        public int[] initialAmountMap;
        
        private HighlightedObject highlightedObject;
        private OpenSimpleTextTooltip tooltip;

        /// <summary>
        /// Adds components to go, so Construct must already have run. The product is looked up
        /// directly through GameData rather than through ContentCreationUtil.
        /// </summary>
        public override void LoadData()
        {
            this.highlightedObject = this.go.AddComponent<HighlightedObject>();
            this.tooltip = this.go.AddComponent<OpenSimpleTextTooltip>();
            this.tooltip.text = this.displayName;
            
            obj.resourceProduct = GameData.instance.GetAsset<ProductDefinition>(this.product);
        }
    }
}

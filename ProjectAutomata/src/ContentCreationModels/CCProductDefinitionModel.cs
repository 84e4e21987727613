/*
 * Fills a ProductDefinition asset from JSON. It copies the flags and resolves the tag, category,
 * sprite icon, SVG icon and price formula names to assets.
 */
using System.Linq;
using SVGImporter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductDefinition))]
    public class CCProductDefinitionModel : CCSingleSOModel<ProductDefinition>
    {
        /// <summary>
        /// Each alias names the ProductDefinition field its value is copied into; for example,
        /// displayName goes to productName.
        /// </summary>
        [CCMValidationFieldAlias("productName")]
        public string displayName;
        
        public string category;
        
        [CCMValidationFieldAlias("endGameProduct")]
        public bool   isEndgameProduct;
        public bool   disableContracts;
        
        /// <summary>
        /// Starts empty, so a product without a tags key still yields an empty tag array.
        /// </summary>
        public string[] tags = new string[0];
        
        public string icon;
        public string svgIcon;
        public string visualRepresentation;
        
        [CCMValidationFieldAlias("price")]
        public string priceFormula;

        public override void LoadData()
        {
            obj.productName           = this.displayName;
            obj.endGameProduct        = this.isEndgameProduct;
            obj.disableContracts      = this.disableContracts;
            obj.tags                  = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(this.tags).ToArray();
            obj.category              = ContentCreationUtil.ResolveGameDataAsset<DataCategory>(this.category);
            // The sprite icon goes through the game-data lookup, while the SVG icon goes through
            // ResolveAsset.
            obj.icon                  = ContentCreationUtil.ResolveGameDataAsset<UnityEngine.Sprite>(this.icon);
            obj.svgIcon               = ContentCreationUtil.ResolveAsset<SVGAsset>(this.svgIcon);
            obj.price                 = ContentCreationUtil.ResolveGameDataAsset<Formula>(this.priceFormula);
        }
    }
}

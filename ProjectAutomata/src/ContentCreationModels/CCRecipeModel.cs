/*
 * Maps a JSON recipe onto a Recipe asset. Ingredient and result entries become product lists, and
 * module and icon names become assets.
 */
using System.Linq;
using SVGImporter;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Recipe))]
    public class CCRecipeModel : CCSingleSOModel<Recipe>
    {
        public bool       excludeInRecipeGraph;
        public float      gameDays;
        
        [CCMValidationFieldAlias("Title")]
        public string     displayName;
        
        public bool usedByWaterResourceHarvester = false;
        public string[] requiredModules;
        public string[] requiredResourceNodeProducts;

        [CCMValidationFieldAlias("SvgIcon")]
        public string svgIcon;
        /// <summary>
        /// Each entry is a product name with an amount, turned into a Product by
        /// CCProductSubModel.Get.
        /// </summary>
        public CCProductSubModel[] ingredients;
        public CCProductSubModel[] result;

        public override void LoadData()
        {
            this.obj.excludeInRecipeGraph = this.excludeInRecipeGraph;
            this.obj.gameDays             = this.gameDays;
            this.obj.Title                = this.displayName;
            this.obj.usedByWaterResourceHarvester = this.usedByWaterResourceHarvester;
            // Only lists that are present are replaced, so a recipe with no result key keeps
            // whatever result the Recipe object already holds. For example, two ingredient entries
            // give a two-item ProductList.
            if (this.ingredients != null)
            {
                this.obj.ingredients = new ProductList(ingredients.Select(i => i.Get()));
            }
            if (this.result != null)
            {
                this.obj.result      = new ProductList(result.Select(i => i.Get()));
            }
            // Module names resolve as Building assets.
            this.obj.requiredModules      = ContentCreationUtil.ResolveGameDataAssets<Building>(this.requiredModules).ToArray();
            this.obj.SvgIcon              = ContentCreationUtil.ResolveAsset<SVGAsset>(this.svgIcon);
        }
    }
}

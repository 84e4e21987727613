/*
 * Generic base for recipe user models. _LoadData resolves by name the initial recipe, the list of
 * available recipes, two analysis item definitions and the product icon prefab. It copies the
 * production speed and the icon update interval as they are. The analysis items and the icon
 * prefab start with fixed names, so content can leave them out.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// Runtime statistics and event fields are excluded from missing-field validation, because the
	/// model has no counterpart for them.
	/// </summary>
	[CCMValidationSupressMissingFields("producedLastMonth", "producedThisMonth", "totalProduced", "currentProducedAverage", "openReservations", "producedLastMonth", "productIcon", "onRecipeChanged")]
	public class CCCRecipeUserModelBase<T> : ContentCreationComponentModel<T> where T : RecipeUser
	{
		/* fields */
		public string initialRecipe;
		public string productionAnalysisItemDef = "UnitsProduced";
		public string efficiencyAnalysisItemDef = "BuildingEfficiency";
		public float productionSpeed;
		public string[] availableRecipes;
		public string productIconPrefab = "ProductIcon";
		public float productIconUpdaterInterval = 1f;
		
		
		
		/* load data */
		protected override void _LoadData(T component) {
			component.initialRecipe = ContentCreationUtil.ResolveGameDataAsset<Recipe>(initialRecipe);
			component.productionSpeed = productionSpeed;
			component.availableRecipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(availableRecipes).ToArray();
			component.productionAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(productionAnalysisItemDef);
			component.efficiencyAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(efficiencyAnalysisItemDef);
			component.productIconPrefab = ContentCreationUtil.ResolveGameDataAsset<ProductIcon>(productIconPrefab);
			component.productIconUpdaterInterval = productIconUpdaterInterval;
		}
	}
}

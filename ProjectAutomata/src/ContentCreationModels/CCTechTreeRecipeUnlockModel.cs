/*
 * Adds recipe unlocks. After the shared unlock fields load, each recipe name is resolved to a
 * Recipe asset and the results are stored as an array.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TechTreeRecipeUnlock))]
	public class CCTechTreeRecipeUnlockModel : CCTechTreeUnlockModel<TechTreeRecipeUnlock> {

		public string[] recipes;

		public override void LoadData() {
			base.LoadData();
			obj.recipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(recipes).ToArray();
		}
	}
}

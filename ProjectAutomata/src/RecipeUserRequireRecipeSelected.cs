/*
 * Passes when the RecipeUser's current recipe converts to true.
 */
namespace ProjectAutomata
{
	public class RecipeUserRequireRecipeSelected : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_recipeUser = GetComponent<RecipeUser>();
		}

		public override bool IsRequirementMet()
		{
			return _recipeUser.currentRecipe;
		}

		private RecipeUser _recipeUser;
	}
}

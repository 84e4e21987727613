/*
 * Picks what to build next for the chosen product goal: the goal product itself, or the deepest
 * ingredient in its first-recipe chain whose supply falls short, together with the product that
 * needs it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Choose Next Product")]
	public class ChooseNextProductAction : AiPlayerAction
	{
		public SharedAiProductGoal productGoal;
		public SharedProductDefinition result;
		public SharedProductDefinition parentProduct;

		private bool NeedsIngredient(IProductionTracker production, ProductDefinition product, out ProductDefinition neededIngredient, out ProductDefinition neededFor)
		{
			neededIngredient = null;
			neededFor = null;
			ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(product);
			Recipe recipe = recipes[0];
			foreach (Product ingredient in recipe.ingredients)
			{
				// The recursion runs before this ingredient's own check, so a shortfall further
				// down the chain is reported first.
				if (NeedsIngredient(production, ingredient.definition, out neededIngredient, out neededFor))
				{
					return true;
				}
				// An ingredient amount of 4 over a 2-day recipe needs 2 per day; net production of
				// 1.5 counts as a shortfall.
				float dailyUsage = ingredient.amount / recipe.gameDays;
				if (production.GetDailyNetProduction(ingredient.definition) < dailyUsage)
				{
					neededIngredient = ingredient.definition;
					neededFor = product;
					return true;
				}
			}
			
			return false;
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			result.Value = productGoal.Value.product;
			parentProduct.Value = null;
			ProductDefinition neededIngredient;
			ProductDefinition neededFor;
			if (NeedsIngredient(state.player.zones, result.Value, out neededIngredient, out neededFor))
			{
				result.Value = neededIngredient;
				parentProduct.Value = neededFor;
			}
			return TaskStatus.Success;
		}
	}
}

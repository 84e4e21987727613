/*
 * Sets the new producer's recipe to the first recipe of the chosen product, leaving gatherers and
 * buildings without a recipe user unchanged. The task fails only when there is no producer
 * building.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Set Recipe")]
	public class SetRecipe : AiPlayerAction
	{
		public BuildingCategory gathererCategory;
		public SharedProductDefinition product;
		public SharedBuilding producer;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			Building producerBuilding = producer.Value;
			if (producerBuilding == null)
			{
				return TaskStatus.Failure;
			}

			if (producerBuilding.recipeUser != null && !producerBuilding.category.IsInCategory(gathererCategory))
			{
				ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(product.Value);
				Recipe recipe = recipes[0];
				producerBuilding.recipeUser.currentRecipe = recipe;
			}

			return TaskStatus.Success;
		}
	}
}

/*
 * Base for tree tasks that research a recipe. The subclass chooses the recipe. While it is locked,
 * the task finds the tech-tree unlock that lists it and queues that research if it is not queued
 * yet. The task reports Running until the recipe is unlocked.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	public abstract class UnlockRecipeAction : AiPlayerAction
	{
		protected abstract Recipe GetRecipeToUnlock();

		/// <summary>
		/// Returns the first recipe-unlock asset that lists the recipe, or null.
		/// </summary>
		private TechTreeUnlock FindRecipeUnlock(Recipe recipe)
		{
			var recipeUnlocks = GameData.instance.GetAssetsRO(typeof(TechTreeRecipeUnlock));
			foreach (TechTreeRecipeUnlock recipeUnlock in recipeUnlocks)
			{
				foreach (var recipeInUnlock in recipeUnlock.recipes)
				{
					if (recipeInUnlock == recipe)
						return recipeUnlock;
				}
			}

			return null;
		}


		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			var recipe = GetRecipeToUnlock();
			var tech = state.player.Get<ITechTreeAgent>();

			if (!tech.IsRecipeUnlocked(recipe))
			{
				var recipeUnlock = FindRecipeUnlock(recipe);
				
				if (!tech.research.IsEnqueuedForResearch(recipeUnlock))
					tech.research.ResearchUnlock(recipeUnlock);
				
				return TaskStatus.Running;
			}
			else
			{
				return TaskStatus.Success;
			}
		}
	}
}

/*
 * Demolishes the AI's production buildings that serve none of its pursued goals. The needed set
 * holds every goal product plus all ingredients reached through first recipes. A demolishable
 * recipe user with no current recipe, or whose recipe yields nothing in that set, is queued. Each
 * queued building's zone has its can't-build cache cleared before all targets are demolished
 * together.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Demolish Unused Buildings")]
	public class DemolishUnusedBuildingsAction : AiPlayerAction
	{
		private void CollectRequiredProducts(ReadOnlyList<AiProductGoal> productGoals, HashSet<ProductDefinition> requiredProducts)
		{
			foreach (AiProductGoal goal in productGoals)
			{
				CollectRequiredIngredients(goal.product, requiredProducts);
				requiredProducts.Add(goal.product);
			}
		}

		private void CollectRequiredIngredients(ProductDefinition product, HashSet<ProductDefinition> requiredIngredients)
		{
			// Only the first recipe is followed; the set drops duplicate products, though shared
			// ingredients are still walked again.
			ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(product);
			foreach (Product ingredient in recipes[0].ingredients)
			{
				CollectRequiredIngredients(ingredient.definition, requiredIngredients);
				requiredIngredients.Add(ingredient.definition);
			}
		}

		private bool IsUnusedRecipeUser(RecipeUser recipeUser, HashSet<ProductDefinition> requiredIngredients)
		{
			Recipe recipe = recipeUser.currentRecipe;
			if (!recipe)
			{
				return true;
			}
			foreach (Product product in recipe.result)
			{
				if (requiredIngredients.Contains(product.definition))
				{
					return false;
				}
			}
			return true;
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			AiPlayer player = state.player;
			HashSet<ProductDefinition> requiredProducts = HashSetPool<ProductDefinition>.Get();
			CollectRequiredProducts(state.productGoals, requiredProducts);

			List<IDemolishable> demolishTargets = ListPool<IDemolishable>.Get();
			foreach (RecipeUser recipeUser in player.buildings.recipeUsers)
			{
				if (player.repurposing.CanDemolish(recipeUser.building) && IsUnusedRecipeUser(recipeUser, requiredProducts))
				{
					demolishTargets.Add(recipeUser.building);
					RegionZones zones;
					// The zone is first searched in the building's own region; if those zones
					// aren't ready, no other region is searched and no cache is cleared.
					if (player.zones.TryGetZonesIfReady(recipeUser.building.region, out zones))
					{
						RegionZone zone;
						zones.FindBuildingZone(recipeUser.building, out zone);
						if (zone == null)
						{
							// Falls back to the player's other owned regions, stopping at the
							// first one whose zones contain the building.
							foreach (Region region in player.ownedRegions)
							{
								if (region != recipeUser.building.region)
								{
									if (player.zones.TryGetZones(region, out zones))
									{
										zones.FindBuildingZone(recipeUser.building, out zone);
										if (zone != null)
										{
											break;
										}
									}
								}
							}
						}
						if (zone == null)
						{
							Debug.LogError($"Could not find zone of '{ recipeUser.buildingName }' for '{ player.actorName }'!");
						}
						else
						{
							zone.ClearCantBuildCache();
						}
					}
				}
			}

			// The set goes back to the pool once the targets are collected; the list is returned
			// only after Demolish.All.
			HashSetPool<ProductDefinition>.Return(requiredProducts);
			if (demolishTargets.Count > 0)
			{
				Demolish.All(demolishTargets, player);
			}
			ListPool<IDemolishable>.Return(demolishTargets);

			return TaskStatus.Success;
		}
	}
}

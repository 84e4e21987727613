/*
 * Keeps the AI's product goal lists in line with its contracts and, when idle, adds one shop
 * delivery goal. Each update first drops contract goals, pursued or on hold, whose contract no
 * longer exists, then adds a goal for each active contract not already covered. Only if no
 * contract goal was added and every pursued goal is satisfied does it score shop products and add
 * the best one.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Add Product Goal")]
	public class AddProductGoalAction : AiPlayerAction
	{
		/// <summary>
		/// Looks only at the product's first recipe and that recipe's first unlock; a product with
		/// no recipe or no unlock counts as not a teaser.
		/// </summary>
		private static bool IsTeaserUnlock(ProductDefinition product)
		{
			ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(product);
			if (!recipes.notNull || recipes.count == 0)
			{
				return false;
			}
			ReadOnlyList<TechTreeRecipeUnlock> unlocks = ManagerBehaviour<TechTreeManager>.instance.GetUnlocksForRecipe(recipes[0]);
			if (!unlocks.notNull || unlocks.count == 0)
			{
				return false;
			}
			return unlocks[0].isTeaser;
		}

		private void RemoveObsoleteContractGoals(BehaviourTreeAiPlayerBrainState state)
		{
			RemoveObsoleteContractGoals(state, state.productGoals);
			RemoveObsoleteContractGoals(state, state.productGoalsOnHold);
		}

		private void RemoveObsoleteContractGoals(BehaviourTreeAiPlayerBrainState state, ReadOnlyList<AiProductGoal> goals)
		{
			IContractsAgent contracts = state.player.contracts;
			// Walks from the end so goals removed by RemoveProductGoal would not shift the ones
			// still to visit; non-contract goals are left alone.
			for (int i = goals.count - 1; i >= 0; --i)
			{
				AiContractProductGoal goal = goals[i] as AiContractProductGoal;
				if (goal != null)
				{
					SettlementBase settlement = goal.destination.settlement;
					Contract _;
					if (!contracts.TryGetContract(goal.product, settlement, out _))
					{
						state.RemoveProductGoal(goal);
					}
				}
			}
		}

		private bool AddGoalsForAllContracts(BehaviourTreeAiPlayerBrainState state)
		{
			IContractsAgent contracts = state.player.contracts;
			bool isAddedAnyGoal = false;
			foreach (Contract contract in contracts.activeContracts)
			{
				if (!state.IsProductGoalPursuedOrOnHold(contract.product, contract.target.logistics))
				{
					state.AddProductGoal(new AiContractProductGoal(contract));
					isAddedAnyGoal = true;
				}
			}
			return isAddedAnyGoal;
		}

		/// <summary>
		/// True when every pursued goal is satisfied, including when there are no goals at all.
		/// </summary>
		private bool NeedsNewShopDeliveryGoal(BehaviourTreeAiPlayerBrainState state)
		{
			foreach (AiProductGoal goal in state.productGoals)
			{
				if (!goal.IsSatisfied(state.player))
				{
					return false;
				}
			}
			return true;
		}

		private void AddShopDeliveryGoal(BehaviourTreeAiPlayerBrainState state)
		{
			ProductDefinition bestProduct = null;
			Shop bestShop = null;
			float bestScore = float.NegativeInfinity;

			foreach (Region region in state.player.ownedRegions)
			{
				if (!state.player.repurposing.CanSellInRegion(region))
				{
					continue;
				}
				foreach (Shop shop in region.settlement.buildings.shops)
				{
					foreach (ProductDefinition product in shop.sold)
					{
						if (IsTeaserUnlock(product) ||
							state.player.contracts.HasContract(product) ||
							state.IsProductGoalPursuedOrOnHold(product, shop.logistics) ||
							!state.player.zones.HasRequiredResources(product) ||
							state.player.HatesProduct(product))
						{
							continue;
						}

						// Score is price times demand per consumption interval: price 10, demand
						// 20 and interval 5 give 40. The strict comparison below keeps the first
						// shop found on ties.
						float score = shop.GetPrice(product, state.player);
						score *= shop.GetDemand(product, state.player);
						score /= shop.settlement.config.growth.consumeProductsInterval;

						if (score > bestScore)
						{
							bestProduct = product;
							bestShop = shop;
							bestScore = score;
						}
					}
				}
			}

			// Still negative infinity means no product passed the filters, so no goal is added.
			if (!float.IsNegativeInfinity(bestScore))
			{
				state.AddProductGoal(new AiShopDeliveryProductGoal(bestProduct, bestShop));
			}
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			RemoveObsoleteContractGoals(state);
			if (!AddGoalsForAllContracts(state) && NeedsNewShopDeliveryGoal(state))
			{
				AddShopDeliveryGoal(state);
			}
			return TaskStatus.Success;
		}
	}
}

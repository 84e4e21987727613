/*
 * Keeps each ready zone's last warehouse requesting the products the zone lacks over the player's
 * logistics network. For each zone with warehouses, it sums a shortfall per product. Ingredients
 * count when the zone's producers consume them faster than it makes them. Goals count when the
 * warehouse already ships to them and their daily need exceeds net production. Each shortfall is
 * scaled by the first recipe's game days. The warehouse's requests for products without a positive
 * amount are cancelled; the rest are updated or newly made.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Update Logistic Requests")]
	public class UpdateLogisticRequestsAction : AiPlayerAction
	{
		private void UpdateLogisticRequests(
			AiPlayer player,
			ReadOnlyList<AiProductGoal> productGoals
		)
		{
			foreach (var region in player.ownedRegions)
			{
				if (player.zones.TryGetZonesIfReady(region, out var zones))
				{
					UpdateLogisticRequests(player, productGoals, zones.industrialZone);
					UpdateLogisticRequests(player, productGoals, zones.ruralZone);
				}
			}
		}

		private void UpdateLogisticRequests(
			AiPlayer player,
			ReadOnlyList<AiProductGoal> productGoals,
			RegionZone zone
		)
		{
			if (zone.warehouses.count == 0)
				return;
			
			// Pre-request needed ingredients for the zone's recipes
			var producedProducts = HashSetPool<ProductDefinition>.Get();
			foreach (var producer in zone.producers)
			{
				foreach (var ingredient in producer.currentRecipe.ingredients)
					producedProducts.Add(ingredient.definition);
			}

			var products = DictionaryPool<ProductDefinition, int>.Get();
			foreach (var product in producedProducts)
			{
				var productionRate = zone.GetDailyNetProduction(product);
				// Products in surplus or near zero need no request. Approximately keeps float
				// noise near zero from producing tiny requests.
				if (productionRate > 0 || Mathf.Approximately(productionRate, 0))
					continue;

				var recipes = RecipeDatabase.instance.GetRecipes(product);
				var firstRecipe = recipes[0];
				// Net production is negative here, so the result is positive. For example, -1.5
				// per day with a 4-day recipe gives ceil(6) = 6.
				products[product] = Mathf.CeilToInt(-1 * productionRate * firstRecipe.gameDays);
			}
			HashSetPool<ProductDefinition>.Return(producedProducts);

			// Request goal dependencies that need to be satisfied before the product goal can be produced

			var manualDestinations = zone.lastWarehouse.building.manualDestinations;
			foreach (var goal in productGoals)
			{
				if (manualDestinations.HasSlot(goal.product, goal.destination))
				{
					if (!products.TryGetValue(goal.product, out var amount))
						amount = 0;

					var demandRate = goal.GetDailyNeed(player);
					var productionRate = zone.GetDailyNetProduction(goal.product);
					// For example, a need of 3 per day against net production of 1 per day leaves
					// 2. With a 2.5-day recipe that adds ceil(5) = 5 to any ingredient amount
					// already found.
					var dailyNeed = demandRate - productionRate;
					if (dailyNeed < 0 || Mathf.Approximately(dailyNeed, 0))
						continue;

					var recipes = RecipeDatabase.instance.GetRecipes(goal.product);
					var firstRecipe = recipes[0];
					amount += Mathf.CeilToInt(dailyNeed * firstRecipe.gameDays);
					
					products[goal.product] = amount;
				}
			}

			var endpoint = zone.lastWarehouse.GetComponent<LogisticNetworkEndpoint>();

			// Remove requests that are not product goals anymore
			var requests = player.logisticNetwork.GetRequests();
			foreach (var request in requests)
			{
				// Only this warehouse's requests are considered; requests from other endpoints
				// stay untouched.
				if (request.endpoint == endpoint)
				{
					if (!products.TryGetValue(request.product, out var amount))
						amount = 0;

					if (amount <= 0)
						request.Cancel();
				}
			}
			// The list from GetRequests is handed back to ListPool here, as TryGetLogisticRequest
			// also does on both of its paths.
			ListPool<LogisticRequest>.Return(requests);

			// Add requests for product goals
			foreach (var kvPair in products)
			{
				var product = kvPair.Key;
				var amount = kvPair.Value;
				if (amount > 0)
					AddOrUpdateLogisticRequest(player, endpoint, product, amount);
			}

			DictionaryPool<ProductDefinition, int>.Return(products);
		}

		private void AddOrUpdateLogisticRequest(
			AiPlayer player,
			LogisticNetworkEndpoint endpoint,
			ProductDefinition product,
			int amount
		)
		{
			// Updating the found request avoids adding a second request for the same product and
			// endpoint.
			if (TryGetLogisticRequest(player, endpoint, product, out var request))
			{
				request.requestedAmount = amount;
			}
			else
			{
				endpoint.MakeRequest(product, amount);
			}
		}

		private bool TryGetLogisticRequest(
			AiPlayer player,
			LogisticNetworkEndpoint endpoint,
			ProductDefinition product,
			out LogisticRequest request
		)
		{
			request = null;
			var requests = player.logisticNetwork.GetRequests(product);
			// Returns the first request for the product that comes from this endpoint.
			for (int i = 0; i < requests.Count; i++)
			{
				request = requests[i];
				if (request.endpoint == endpoint)
				{
					ListPool<LogisticRequest>.Return(requests);
					return true;
				}
			}
			ListPool<LogisticRequest>.Return(requests);
			return false;
		}
		

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			UpdateLogisticRequests(state.player, state.productGoals);
			return TaskStatus.Success;
		}
	}
}

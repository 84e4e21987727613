/*
 * Sizes and links warehouse stock across an AI player's zones, in two passes over its
 * non-repurposed regions with ready zones. The first pass builds a map from each zone's last
 * warehouse to product amounts. It counts 15 days of consumption for every ingredient the zone's
 * producers use. For each warehouse it also adds 15 days of need for goals that warehouse already
 * ships to by manual slot. The second pass caps each warehouse's storage at its amounts and aims
 * every other zone warehouse's slots at it. The pooled dictionaries are returned at the end.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Setup Inter Zone Transport")]
	public class SetupInterZoneTransportAction : AiPlayerAction
	{
		/// <summary>
		/// For example, a consumption of 2.3 per day becomes ceil(2.3 × 15) = ceil(34.5) = 35
		/// units.
		/// </summary>
		private const int KEEP_ENOUGH_PRODUCT_FOR_DAYS = 15;


		private void InitializeProductMap(AiPlayer player, ReadOnlyList<AiProductGoal> goals, RegionZone zone, Dictionary<Warehouse, Dictionary<ProductDefinition, int>> productMap)
		{
			var warehouse = zone.lastWarehouse;
			if (warehouse == null)
				return;

			// Two zones can share a last warehouse. In that case the second zone adds its amounts
			// to the same inner dictionary.
			bool isNewMap = !productMap.TryGetValue(warehouse, out var products);
			if (isNewMap)
			{
				products = DictionaryPool<ProductDefinition, int>.Get();
				productMap[warehouse] = products;
			}

			var producedProducts = HashSetPool<ProductDefinition>.Get();
			foreach (var producer in zone.producers)
			{
				foreach (var ingredient in producer.currentRecipe.ingredients)
					producedProducts.Add(ingredient.definition);
			}
			foreach (var product in producedProducts)
			{
				var rate = zone.GetDailyConsumption(product);
				products.TryGetValue(product, out var existingAmount);
				// existingAmount is 0 when the product is absent, so amounts from zones sharing a
				// warehouse add up.
				products[product] = existingAmount + Mathf.CeilToInt(rate * KEEP_ENOUGH_PRODUCT_FOR_DAYS);
			}
			HashSetPool<ProductDefinition>.Return(producedProducts);

			// Goals depend on the warehouse, not the zone, so they are added once per warehouse.
			if (!isNewMap)
				return;

			var manualDestinations = warehouse.building.manualDestinations;
			foreach (var goal in goals)
			{
				// Only goals that this warehouse already serves through a manual slot count toward
				// its stock.
				if (manualDestinations.HasSlot(goal.product, goal.destination))
				{
					if (!products.TryGetValue(goal.product, out var amount))
						amount = 0;
					amount += Mathf.CeilToInt(goal.GetDailyNeed(player) * KEEP_ENOUGH_PRODUCT_FOR_DAYS);
					products[goal.product] = amount;
				}
			}
		}


		private void SetupTransportToZone(AiPlayer player, RegionZone zone, Dictionary<Warehouse, Dictionary<ProductDefinition, int>> productMap)
		{
			var warehouse = zone.lastWarehouse;
			if (warehouse == null)
				return;

			var products = productMap[warehouse];

			// Caps from the previous run are cleared before the current amounts are set, so a
			// product no longer in the map keeps no old cap.
			warehouse.storage.ClearMaxAccepted();
			foreach (var product in products)
			{
				var productDefinition = product.Key;
				var amount = product.Value;
				warehouse.storage.SetMaxAccepted(productDefinition, amount);
			}

			// Each other distinct warehouse in the player's ready zones becomes a source for this
			// one.
			foreach (var region in player.ownedRegions)
			{
				if (!player.repurposing.IsRepurposedRegion(region) && player.zones.TryGetZonesIfReady(region, out var regionZones))
				{
					SetupTransportToWarehouse(productMap, warehouse, regionZones.industrialZone);
					SetupTransportToWarehouse(productMap, warehouse, regionZones.ruralZone);
				}
			}
		}


		private void SetupTransportToWarehouse(
			Dictionary<Warehouse, Dictionary<ProductDefinition, int>> productMap,
			Warehouse destination,
			RegionZone sourceZone
		)
		{
			var source = sourceZone.lastWarehouse;
			if (source == null || source == destination)
				return;

			var destinationProducts = productMap[destination];

			// The keys are copied into a pooled set so the slot scan below can test membership.
			var products = HashSetPool<ProductDefinition>.Get();
			foreach (var product in destinationProducts.Keys)
				products.Add(product);

			var manualDestinations = source.building.manualDestinations;

			// Clear slots where the item is not needed anymore
			for (int i = manualDestinations.slots.Count - 1; i >= 0; i--)
			{
				var slot = manualDestinations.slots[i];
				if (slot.destination != destination.logistics)
					continue;
				
				bool clearSlot = !products.Contains(slot.product);
				// Also clear slots for products the source zone doesn't produce in surplus
				clearSlot |= sourceZone.GetDailyNetProduction(slot.product) <= 0;

				if (clearSlot)
					slot.Clear(clearProduct: true);
			}

			// The source has an entry because the first pass applied the same region and zone
			// filter.
			var sourceProducts = productMap[source];

			foreach (var product in products)
			{
				// Each product in the destination's map gets a slot to it. An existing matching
				// slot is reused when one is found.
				if (!manualDestinations.TryGetSlot(product, destination.logistics, out var slot))
				{
					slot = manualDestinations.GetOrAddSlotWithoutDestination();
					slot.destination = destination.logistics;
					slot.product = product;
				}

				if (!sourceProducts.TryGetValue(product, out var amount))
					amount = 0;
				// The value is the source warehouse's own target amount from the map, or 0 when
				// the source has none.
				slot.minStoredAtSource = amount;
			}

			HashSetPool<ProductDefinition>.Return(products);
		}


		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			var player = state.player;
			var goals = state.productGoals;

			// The whole map is filled before any warehouse is configured, because linking a
			// destination also reads the source's amounts.
			var productMap = DictionaryPool<Warehouse, Dictionary<ProductDefinition, int>>.Get();
			foreach (var region in player.ownedRegions)
			{
				if (!player.repurposing.IsRepurposedRegion(region) && player.zones.TryGetZonesIfReady(region, out var regionZones))
				{
					InitializeProductMap(player, goals, regionZones.industrialZone, productMap);
					InitializeProductMap(player, goals, regionZones.ruralZone, productMap);
				}
			}

			foreach (var region in player.ownedRegions)
			{
				if (!player.repurposing.IsRepurposedRegion(region) && player.zones.TryGetZonesIfReady(region, out var regionZones))
				{
					SetupTransportToZone(player, regionZones.industrialZone, productMap);
					SetupTransportToZone(player, regionZones.ruralZone, productMap);
				}
			}

			// The inner dictionaries go back to their pool before the outer one.
			foreach (var products in productMap.Values)
				DictionaryPool<ProductDefinition, int>.Return(products);
			DictionaryPool<Warehouse, Dictionary<ProductDefinition, int>>.Return(productMap);

			return TaskStatus.Success;
		}
	}
}

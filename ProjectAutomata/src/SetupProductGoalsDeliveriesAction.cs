/*
 * Points warehouse manual-delivery slots at what the AI player must supply. For each active
 * contract, every warehouse in each ready zone gets a slot sending the product to the contract
 * target. Slots for that product to other destinations are cleared. Each goal without a contract
 * gets a slot from the last warehouse of the zone producing the product in the destination's
 * region. A final pass clears slots to non-warehouse destinations that no pursued goal matches.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Setup Product Goals Deliveries")]
	public class SetupProductGoalsDeliveriesAction : AiPlayerAction
	{
		private void SetupContractDeliveries(
			AiPlayer player
		)
		{
			foreach (var contract in player.contracts.activeContracts)
			{
				SetupContractDeliveries(player, contract);
			}
		}

		private void SetupContractDeliveries(
			AiPlayer player,
			Contract contract
		)
		{
			foreach (var region in player.ownedRegions)
			{	
				if (player.zones.TryGetZonesIfReady(region, out var zones))
				{
					SetupContractDeliveries(contract, zones.industrialZone);
					SetupContractDeliveries(contract, zones.ruralZone);
				}
			}
		}

		private void SetupContractDeliveries(
			Contract contract,
			RegionZone zone
		)
		{
			foreach (var warehouse in zone.warehouses)
			{
				var manualDestinations = warehouse.GetComponent<ManualDestinationManager>();
				
				// Clear any invalid slots pertaining to the contract
				for (int i = manualDestinations.slots.Count - 1; i >= 0; i--)
				{
					var slot = manualDestinations.slots[i];
					// Only this contract's product is touched. For example, a slot sending the
					// product to a shop is cleared, while a slot for another product stays.
					if (slot.product == contract.product && slot.destination != contract.target.logistics)
						slot.Clear(clearProduct: true);
				}
				// SetupSlot leaves an existing matching slot as it is, so repeated runs do not add
				// duplicates.
				SetupSlot(manualDestinations, contract.product, contract.target.logistics);
			}
		}

		private void SetupShopDeliveries(BehaviourTreeAiPlayerBrainState state)
		{
			var contracts = state.player.contracts;
			var goals = state.productGoals;
			foreach (var goal in goals)
			{
				var product = goal.product;
				
				// Ignore product goals if we have a contract for the product
				// Contracts are higher priority and will be set up separately by SetupContractDeliveries
				if (contracts.HasContract(product))
					continue;

				var destination = goal.destination;

				// The destination is a shop, use the shop's zone to figure out the warehouse to use

				if (!state.player.zones.TryGetProductionZone(
					destination.building.region, 
					product, 
					out var productionZone
				))
					continue;

				var source = productionZone.lastWarehouse;
				if (source == null)
					continue;

				SetupSlot(source.building.manualDestinations, product, destination.logistics);
			}
		}

		private void SetupSlot(
			ManualDestinationManager manualDestinations,
			ProductDefinition product,
			BuildingLogistics destinaton
		)
		{
			// Nothing is added when a slot already sends this product to this destination.
			if (manualDestinations.HasSlot(product, destinaton))
				return;

			var slot = manualDestinations.GetOrAddSlotWithoutDestination();
			slot.product = product;
			slot.destination = destinaton;
		}

		private void ClearUnusedSlots(BehaviourTreeAiPlayerBrainState state)
		{
			foreach (var region in state.player.ownedRegions)
			{
				if (state.player.zones.TryGetZonesIfReady(region, out var zones))
				{
					ClearUnusedSlots(state, zones.industrialZone);
					ClearUnusedSlots(state, zones.ruralZone);
				}
			}
		}

		private void ClearUnusedSlots(
			BehaviourTreeAiPlayerBrainState state,
			RegionZone zone
		)
		{
			foreach (var warehouse in zone.warehouses)
			{
				var manualDestinations = warehouse.building.manualDestinations;
				for (int i = manualDestinations.slots.Count - 1; i >= 0; i--)
				{
					var slot = manualDestinations.slots[i];
					// Slots missing a destination or a product are left untouched.
					if (!slot.hasValidDestinationAndProduct)
						continue;

					// Slots aimed at another warehouse are always kept. Other slots, such as those
					// to shops, survive only if a pursued goal matches their product and
					// destination. A goal on hold does not keep its slot.
					var destination = slot.destination.GetComponent<Warehouse>();
					bool isDestinationWarehouse = destination != null;
					if (!isDestinationWarehouse && !state.IsPursuingProductGoal(slot.product, slot.destination))
						slot.Clear(clearProduct: true);
				}
			}
		}


		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			// The clearing pass runs last, so it sees, and can remove, slots added by the two
			// passes before it.
			SetupContractDeliveries(state.player);
			SetupShopDeliveries(state);
			ClearUnusedSlots(state);
			return TaskStatus.Success;
		}
	}
}

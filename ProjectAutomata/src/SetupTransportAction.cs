/*
 * Wires the building the tree just placed into the last warehouse of the zone it was built in.
 * Buildings with neither a recipe user nor a module are left alone. Only recipe users are
 * configured. A recipe user within the warehouse's range becomes its client. An out-of-range
 * gatherer loses automatic warehouse logistics and has each recipe output routed to the warehouse
 * by manual slot.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Setup Transport")]
	public class SetupTransportAction : AiPlayerAction
	{
		public BuildingCategory gathererCategory;

		public SharedAiProductGoal productGoal;
		public SharedRegionZone productionZone;

		public SharedBuilding lastBuilt;
		public SharedRegionZone lastBuiltZone;

		
		private void SetupManualDestinationsAndAwh(Warehouse warehouse, Recipe recipe)
		{
			var building = lastBuilt.Value;

			if (!warehouse.IsWithinRange(building.tile))
			{
				if (!building.category.IsInCategory(gathererCategory))
				{
					// Other out-of-range buildings are only logged, and the task still reports
					// success.
					Debug.LogError($"Built '{building.buildingName}' outside of warehouse range!");
					return;
				}

				// Don't rely on logistics network for delivery, because the input is too far away from the warehouse range
				// Forward output directly to the warehouse itself
				building.logistics.options &= ~LogisticsUserOptions.AUTO_WH;

				var manualDestinations = building.GetComponent<ManualDestinationManager>();
				foreach (Product product in recipe.result)
				{
					var dest = manualDestinations.GetOrAddSlotWithoutDestination();
					dest.product = product.definition;
					dest.destination = warehouse.logistics;
				}
			}
			else
			{
				if (building.GetComponent<IWarehouseClient>() is IWarehouseClient warehouseClient)
				{
					// The warehouse is set on the client directly, and cycles is set to 1.
					warehouseClient.cycles = 1;
					warehouseClient.warehouse = warehouse;
				}
			}
		}

		
		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			var building = lastBuilt.Value;
			if (building.recipeUser == null && building.module == null)
				return TaskStatus.Success;

			var zone = lastBuiltZone.Value;
			var warehouse = zone.lastWarehouse;

			if (building.recipeUser != null)
			{
				var recipe = building.recipeUser.currentRecipe;
				SetupManualDestinationsAndAwh(warehouse, recipe);
			}

			return TaskStatus.Success;
		}
	}
}

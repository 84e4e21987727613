/*
 * Base class for view models that report progress on a dynamic event's objective. It exposes
 * elapsed time as a fraction and a factory that builds the matching status view models from the
 * event's objective checker.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public abstract class WorldEventObjectiveStatusViewModelBase
	{
		protected DynamicWorldEvent _worldEvent;

		public abstract string currentStatus { get; }
		/// <summary>
		/// Computed as 1 minus duration over durationInDays: with duration 10 and durationInDays
		/// 30, it gives 1 - 10/30, about 0.67.
		/// </summary>
		public float timeProgress => 1 - ((float)_worldEvent.duration / (float)_worldEvent.GetData<DynamicWorldEventData>().durationInDays);
		public DynamicWorldEvent worldEvent => _worldEvent;

		public WorldEventObjectiveStatusViewModelBase(DynamicWorldEvent worldEvent)
		{
			_worldEvent = worldEvent;
		}
		
		protected T GetChecker<T>() where T : WorldEventObjectiveCheckerBase
		{
			// Returns null when the checker is not of type T.
			return _worldEvent.objectiveChecker as T;
		}

		public static void CreateViewModels(DynamicWorldEvent worldEvent, ref List<WorldEventObjectiveStatusViewModelBase> list)
		{
			// Appends to the given list, creating it if it is null; existing entries are kept.
			if (list == null)
			{
				list = new List<WorldEventObjectiveStatusViewModelBase>();
			}

			// Delivery and generation checkers get one status view model per product target, while
			// efficiency and research checkers get a single one each. The checks are independent,
			// so every matching check adds its view models.
			if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerSettlementDelivery settlementDeliveryChecker)
			{
				foreach (var target in worldEvent.GetObjective<SettlementDeliveryDynamicEventObjective>().productTargets)
				{
					var viewModel = new WorldEventObjectiveStatusSettlementDelivery(worldEvent);
					viewModel.SetProductTarget(target, "Unknown product");
					list.Add(viewModel);
				}
			}
			if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerProductGeneration productGenerationChecker)
			{
				foreach (var target in worldEvent.GetObjective<ProductGenerationDynamicEventObjective>().productTargets)
				{
					var viewModel = new WorldEventObjectiveStatusProductGeneration(worldEvent);
					viewModel.SetProductTarget(target, "Unknown product");
					list.Add(viewModel);
				}
			}
			if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerBuildingEfficiency buildingEfficiencyChecker)
			{
				list.Add(new WorldEventObjectiveStatusBuildingEfficiency(worldEvent));
			}
			if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerResearch researchChecker)
			{
				list.Add(new WorldEventObjectiveStatusResearch(worldEvent));
			}
		}
	}
}

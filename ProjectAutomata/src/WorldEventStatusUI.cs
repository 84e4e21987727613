/*
 * Keeps the objective status view models for the active player's running dynamic events. It fills
 * the list for events already active when the world is ready, then updates it as events start and
 * end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldEventStatusUI : MonoBehaviour, ILateWorldReadyListener
	{
		public List<WorldEventObjectiveStatusViewModelBase> objectiveStatuses = new List<WorldEventObjectiveStatusViewModelBase>();
		List<WorldEventObjectiveStatusViewModelBase> tempObjectiveStatuses = new List<WorldEventObjectiveStatusViewModelBase>();

		private void EventEnded(WorldEventBase worldEventBase)
		{
			// Statuses are matched on event data, so every status whose event shares that data is
			// removed.
			objectiveStatuses.RemoveAll((vm) => { return vm.worldEvent.data == worldEventBase.data; });
		}

		private void EventActivated(WorldEventBase worldEventBase)
		{
			if (worldEventBase is DynamicWorldEvent de)
			{
				// Clearing old entries first keeps a reactivated event from being listed twice.
				// The temporary list is reused and cleared before and after.
				EventEnded(worldEventBase);
				tempObjectiveStatuses.Clear();
				WorldEventObjectiveStatusViewModelBase.CreateViewModels(de, ref tempObjectiveStatuses);
				foreach (var viewModel in tempObjectiveStatuses)
				{
					objectiveStatuses.Add(viewModel);
				}
				tempObjectiveStatuses.Clear();
			}
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (DynamicWorldEvent worldEvent in Player.activeActor.worldEvents.GetActiveDynamicEvents())
			{
				EventActivated(worldEvent);
			}

			// Subscribing after the initial pass means events that are already active are handled
			// by the loop, and later events by these handlers.
			Player.activeActor.worldEvents.eventActivated += EventActivated;
			Player.activeActor.worldEvents.eventEnded += EventEnded;
		}

		void OnDestroy()
		{
			if (Player.activeActor.worldEvents != null)
			{
				Player.activeActor.worldEvents.eventActivated -= EventActivated;
				Player.activeActor.worldEvents.eventEnded -= EventEnded;
			}
		}
	}
}

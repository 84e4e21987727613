/*
 * At each day end reported by TimeManager, applies the current data period to every budget entry
 * and raises OnBudgetDataUpdated. It listens only while enabled, and both the period and the
 * collections are set from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public class BudgetViewModelUpdater : MonoBehaviour
	{
		private GamePeriod gamePeriod;
		private List<BudgetVMEntryCollection> _collection;

		[Serializable]
		public class BudgetUpdateEvent : UnityEvent
		{
		}

		public BudgetUpdateEvent OnBudgetDataUpdated;

		public void SetDataPeriod(GamePeriod period)
		{
			gamePeriod = period;
		}

		public void SetBudgetEntries(List<BudgetVMEntryCollection> collections)
		{
			_collection = collections;
		}

		private void OnEnable()
		{
			// Without a TimeManager instance no subscription is made, and it is not retried until
			// the next enable.
			if (ManagerBehaviour<TimeManager>.instance)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd += UpdateBudgetEntries;
			}
		}

		private void OnDisable()
		{
			if (ManagerBehaviour<TimeManager>.instance)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= UpdateBudgetEntries;
			}
		}

		private void UpdateBudgetEntries(GameDate gd)
		{
			if (_collection != null)
			{
				foreach (var collection in _collection)
				{
					foreach (var entry in collection.entries)
					{
						entry.SetPeriod(gamePeriod);
					}
				}
			}

			// Raised even when no collections have been set.
			OnBudgetDataUpdated.Invoke();
		}
	}
}

/*
 * Base MonoBehaviour for budget panel screens. A subclass fills _collections in LoadData. Show
 * loads data only when NeedsReload says so, pushes currentPeriod into every entry, then raises
 * OnModelSelected with the collections and OnScreenVisible. SetDataPeriod refreshes the entries
 * only when the period length changes. OnEnable repeats the refresh, without OnScreenVisible, only
 * once Start has run and while isVisible is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public abstract class BaseBudgetPanelScreen : MonoBehaviour
	{
		public bool isVisible;

		protected List<BudgetVMEntryCollection> _collections = new List<BudgetVMEntryCollection>();
		/// <summary>
		/// Starts as a zero-length period. Because SetDataPeriod compares only CountDays, a period
		/// with the same day count as this one never triggers a refresh.
		/// </summary>
		protected GamePeriod currentPeriod = new GamePeriod(0, 0, 0);

		[Serializable]
		public class BudgetDataUpdatedEvent : UnityEvent<List<BudgetVMEntryCollection>> { }

		[Serializable]
		public class BudgetScreenVisibleEvent : UnityEvent { }

		public BudgetDataUpdatedEvent OnModelSelected;
		public BudgetScreenVisibleEvent OnScreenVisible;

		public abstract void LoadData();

		public virtual void Show()
		{
			if (NeedsReload())
			{
				LoadData();
			}

			UpdateEntries();
			OnModelSelected.Invoke(_collections);
			OnScreenVisible.Invoke();
			this.isVisible = true;
		}

		public virtual void Hide()
		{
			this.isVisible = false;
		}

		public virtual bool NeedsReload()
		{
			// By default LoadData runs only while nothing is loaded. Once _collections holds
			// anything, Show and OnEnable skip it unless a subclass overrides this.
			return _collections.Count == 0;
		}

		public void SetDataPeriod(GamePeriod period)
		{
			if (currentPeriod.CountDays() != period.CountDays())
			{
				this.currentPeriod = period;

				UpdateEntries();
			}
		}

		public void UpdateEntries()
		{
			foreach (BudgetVMEntryCollection collection in _collections)
			{
				foreach (BudgetViewModelEntry entry in collection.entries)
				{
					entry.SetPeriod(currentPeriod);
				}
			}
		}

		void OnEnable()
		{
			// Unity calls OnEnable before Start, so on first activation this branch is skipped and
			// Start does the refresh through Show.
			if (isVisible && _initialized)
			{
				if (NeedsReload())
				{
					LoadData();
				}

				UpdateEntries();
				OnModelSelected.Invoke(_collections);
			}
		}

		bool _initialized;

		void Start()
		{
			_initialized = true;

			if (isVisible)
			{
				this.Show();
			}
		}

		public interface ISelectableEntry
		{
			bool selected { get; set; }
		}
	}
}

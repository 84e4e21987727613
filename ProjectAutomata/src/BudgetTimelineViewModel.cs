/*
 * Turns a set of toggleable timeline sizes into a GamePeriod for listeners. Enabling one element
 * disables the others with different settings and raises OnTimelineChanged with its period, or
 * with a span derived from today when that span is shorter or the element covers all months.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace ProjectAutomata
{
	public class BudgetTimelineViewModel : MonoBehaviour
	{
		[Serializable]
		public class TimelineSizeElement
		{
			[SerializeField] private bool _enabled;
			public int months;
			public string title;
			public bool isAllMonths;

			public bool enabled
			{
				get => _enabled;
				set
				{
					// Raises only on a real change, so disabling already-disabled elements in
					// UpdateTimeline does not recurse.
					if (_enabled != value)
					{
						_enabled = value;
						OnEnabledChanged?.Invoke(this);
					}
				}
			}

			public event Action<TimelineSizeElement> OnEnabledChanged;

			public void ToggleEnabled()
			{
				enabled = !enabled;
			}
		}

		[Serializable]
		public class TimelineChangeEvent : UnityEvent<GamePeriod>
		{
		}
		public TimelineChangeEvent OnTimelineChanged;

		public TimelineSizeElement[] timeSizeElements;

		private void Awake()
		{
			foreach (var element in timeSizeElements)
			{
				if (element.enabled)
				{
					// Applies elements already enabled in the inspector before subscribing, so
					// listeners get an initial period.
					UpdateTimeline(element);
				}

				element.OnEnabledChanged += UpdateTimeline;
			}
		}

		private void UpdateTimeline(TimelineSizeElement element)
		{
			if (element.enabled)
			{
				foreach (var e in timeSizeElements)
				{
					// Elements with the same month count and all-months flag stay enabled, acting
					// as one choice.
					if (e.months != element.months || e.isAllMonths != element.isAllMonths)
					{
						e.enabled = false;
					}
				}

				var gp = new GamePeriod(0, element.months, 0);
				// The fallback span is built from today moved back one day and then one month.
				var dummyDate = new GamePeriod(ManagerBehaviour<TimeManager>.instance.today);
				dummyDate = dummyDate.AddDays(-1);
				var actualMonthStart = dummyDate.AddMonths(-1);

				// E.g. a 12-month element is replaced by that span whenever its day count exceeds
				// the span's.
				if (element.isAllMonths || gp.CountDays() > actualMonthStart.CountDays())
				{
					gp = actualMonthStart;
				}

				OnTimelineChanged.Invoke(gp);
			}
		}
	}
}

/*
 * Spreads calls of an action over a list across a time interval. Each UpdateElements call handles
 * the slice of elements whose share of the interval has elapsed since the cycle started,
 * continuing from where the previous call stopped. It returns false when a cycle completes and a
 * new one begins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class FlexibleIntervalUpdater<T>
	{
		private float _updateInterval;

		private float _currentUpdateStart;

		private int _startIndex;

		private List<T> _updatables;

		private Action<T> _updateAction;

		public FlexibleIntervalUpdater(float updateInterval, List<T> toUpdate, Action<T> updateAction)
		{
			_updatables = toUpdate;
			_updateAction = updateAction;
			_currentUpdateStart = 0f;
			_startIndex = 0;
			_updateInterval = updateInterval;
		}

		public bool UpdateElements()
		{
			float progress = (Time.time - _currentUpdateStart) / _updateInterval;
			// With 10 elements and 40% of the interval elapsed, endIndex is 4, so elements from
			// the previous start index up to index 3 are updated.
			int endIndex = Mathf.Clamp(Mathf.FloorToInt(progress * (float)_updatables.Count), 0, _updatables.Count);
			for (int i = _startIndex; i < endIndex; i++)
			{
				_updateAction(_updatables[i]);
			}
			// Once past the interval, endIndex has been clamped to Count, so all remaining
			// elements were just handled. The overshoot, capped at one interval, is carried into
			// the next cycle's start time.
			if (progress > 1f)
			{
				_currentUpdateStart = Time.time - Mathf.Min(1f, progress - 1f) * _updateInterval;
				_startIndex = 0;
				return false;
			}
			_startIndex = endIndex;
			return true;
		}
	}
}

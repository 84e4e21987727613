using System;
using System.Linq;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Keeps track of the average of the most recently added values.
	/// </summary>
	[Serializable]
	public class AverageStatistic
	{
		/// <summary>
		/// Newest values are at the front and the oldest at the back, which lets Add trim the
		/// oldest in constant time.
		/// </summary>
		public LinkedList<float> values;

		private int maxHistory;

		public float currentAverage {
			get {
				// Returns 0 when there is no history, which avoids a division by zero.
				if (values.Count == 0)
					return 0;

				// The average is recomputed over at most maxHistory values on every read.
				return values.Sum() / values.Count;
			}
		}

		public AverageStatistic(int maxHistory)
		{
			values = new LinkedList<float>();
			this.maxHistory = maxHistory;
		}

		public void Add(float value)
		{
			values.AddFirst(value);
			// Keeps at most maxHistory values; e.g. with maxHistory 3, adding 1, 2, 3, 4 leaves 4,
			// 3, 2 with an average of 3.
			if (values.Count > maxHistory)
				values.RemoveLast();
		}
	}
}

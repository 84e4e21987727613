using System;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	///  Range float
	/// </summary>
	[Serializable]
	public struct RangedFloat
	{
		/// <summary>
		/// The deterministic path works in units of 1/10000. The range 0.5..1.5 becomes ints
		/// 5000..15000, then is scaled back.
		/// </summary>
		private const float RANDOM_ACCURACY = 10000f;
		private const float ONE_OVER_RANDOM_ACCURACY = 1.0f / RANDOM_ACCURACY; //1/RANDOM_ACCURACY
		public float minValue;
		public float maxValue;

		public RangedFloat(float min, float max)
		{
			minValue = min;
			maxValue = max;
		}

		/// <summary>
		/// Check if value is between the mix and max of out range
		/// </summary>
		/// <param name="value">Value to check</param>
		/// <returns>True if value is between the min and max(exlusive)</returns>
		public bool IsInRange(int value)
		{
			return ((value > minValue) && (value < maxValue));
		}

		/// <summary>
		/// Check if value is between the mix and max of out range
		/// </summary>
		/// <param name="value">Value to check</param>
		/// <returns>True if value is between the min and max(inclusive)</returns>
		public bool IsInRangeInclusive(int value)
		{
			return ((value >= minValue) && (value <= maxValue));
		}

		public float RandomInRange(bool deterministic = false)
		{
			// The deterministic path uses the world's seeded generator so results can be replayed.
			// Truncation to int drops precision below 1/10000.
			return deterministic ? (World.instance.deterministicRandom.Next(
				(int)(RANDOM_ACCURACY * minValue),
				(int)(RANDOM_ACCURACY * maxValue)
				) * ONE_OVER_RANDOM_ACCURACY) :
				UnityEngine.Random.Range(minValue, maxValue);
		}
	}
}

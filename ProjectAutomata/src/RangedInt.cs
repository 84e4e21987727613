/*
 * Serializable integer range with an exclusive and an inclusive membership test and a random draw.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[Serializable]
	public class RangedInt
	{
		[FormerlySerializedAs("minValue")]
		public int min;

		[FormerlySerializedAs("maxValue")]
		public int max;

		public RangedInt(int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		public RangedInt()
		{
		}

		/// <summary>
		/// Strict at both ends: with 2 to 5, only 3 and 4 pass.
		/// </summary>
		public bool IsInRange(int value)
		{
			if (value > min)
			{
				return value < max;
			}
			return false;
		}

		public bool IsInRangeInclusive(int value)
		{
			if (value >= min)
			{
				return value <= max;
			}
			return false;
		}

		/// <summary>
		/// Both ends are included, because Unity's integer Random.Range and System.Random.Next
		/// exclude the upper bound, so max + 1 is passed.
		/// </summary>
		public int RandomInRange(bool deterministic = false)
		{
			if (!deterministic)
			{
				return UnityEngine.Random.Range(min, max + 1);
			}

			return ManagerBehaviour<World>.instance.deterministicRandom.Next(min, max + 1);
		}
	}
}

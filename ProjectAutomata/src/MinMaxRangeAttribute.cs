/*
 * An attribute carrying a lower and an upper bound, applied to RangedFloat fields such as volume
 * and pitch.
 */
using System;

namespace ProjectAutomata
{
	public class MinMaxRangeAttribute : Attribute
	{
		public MinMaxRangeAttribute(float min, float max)
		{
			Min = min;
			Max = max;
		}

		public float Min { get; private set; }
		public float Max { get; private set; }
	}
}

/*
 * Extension method that maps value linearly from one range to another, where either range may be
 * given high-to-low. Example: Remap(2, 0, 10, 100, 0) gives ratio 2 * 100 / 10 = 20, and because
 * the new range is inverted the result is 100 - 20 = 80.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public static class FloatRemap
	{
		public static float Remap(this float value, float oldMin, float oldMax, float newMin, float newMax)
		{
			float currentRange = Mathf.Min(oldMin, oldMax);
			float currentMax = Mathf.Max(oldMin, oldMax);

			bool isInvertedRange = currentRange != oldMin;

			float newRange = Mathf.Min(newMin, newMax);
			float newMinTemp = Mathf.Max(newMin, newMax);
			bool isInvertedNewRange = Math.Abs(newRange - newMin) > float.Epsilon;

			// ratio is the distance above the lower new bound; it is measured from currentMax
			// instead when the old range is inverted.
			float ratio = isInvertedRange ? ((currentMax - value) * (newMinTemp - newRange)) / (currentMax - currentRange) : ((value - currentRange) * (newMinTemp - newRange)) / (currentMax - currentRange);

			if (!isInvertedNewRange)
			{
				return ratio + newRange;
			}

			return newMinTemp - ratio;
		}
	}
}

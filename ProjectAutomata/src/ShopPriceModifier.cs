/*
 * Serializable pair of a product count and a price multiplier, both defaulting to 1.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class ShopPriceModifier
	{
		public int productCount = 1;

		public float priceModifier = 1f;
	}
}

/*
 * Copies shop limits, demand tier modifiers and price modifiers into a new SettlementShopsConfig;
 * both arrays are passed by reference, not copied.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCSettlementShopsConfigSubModel
	{
		public int shopPopulationCoverage = 100000;
		public int max = 9;
		public float[] demandTierModifiers;
		public ShopPriceModifier[] priceModifiers;

	    public SettlementShopsConfig Get()
		{
			return new SettlementShopsConfig
			{
				demandTierModifiers = demandTierModifiers,
				max = max,
				priceModifiers = priceModifiers,
				shopPopulationCoverage = shopPopulationCoverage
			};
		}
	}
}

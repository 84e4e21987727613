/*
 * Holds settlement growth settings with defaults and copies all six into a new
 * SettlementGrowthConfig each time Get is called.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCSettlementGrowthConfigSubModel
	{
	    public int maxProductsAffectingGrowth = 5;
	    public int growthThreshold = 1;
	    public int prosperityThreshold = 5;
	    
	    /// <summary>
	    /// With the default values, growth per consumed product spans 250 to 750; the order of the
	    /// two bounds is not checked here.
	    /// </summary>
	    public int minGrowthPerConsumedProduct = 250;
		public int maxGrowthPerConsumedProduct = 750;

	    /// <summary>
	    /// Defaults to 15 when the data sets no interval.
	    /// </summary>
	    public int consumeProductsInterval = 15;

	    public SettlementGrowthConfig Get()
		{
			return new SettlementGrowthConfig
			{
				consumeProductsInterval = consumeProductsInterval,
				growthThreshold = growthThreshold,
				maxGrowthPerConsumedProduct = maxGrowthPerConsumedProduct,
				maxProductsAffectingGrowth = maxProductsAffectingGrowth,
				minGrowthPerConsumedProduct = minGrowthPerConsumedProduct,
				prosperityThreshold = prosperityThreshold
			};
		}
	}
}

/*
 * Product category whose price and growth multipliers are set after game data loads, taken from
 * the first ProductCategoryModifierInfo asset found.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[System.Serializable]	
	[CreateAssetMenu(menuName = "Rise of Industry/Category/Product Category")]
	public class ProductCategory : DataCategory, IGameDataLoadedListener
	{
		public float priceMultiplier { get; private set; }
		public float growthMultiplier { get; private set; }

		public void OnGameDataLoaded()
		{
			var modifiers = GameData.instance.GetAssetsRO(typeof(ProductCategoryModifierInfo));
			// With no modifier asset, both multipliers stay at 0.
			if (modifiers.count > 0)
			{
				var modifier = (ProductCategoryModifierInfo) modifiers[0];
				priceMultiplier = modifier.GetPriceModifier(this);
				growthMultiplier = modifier.GetGrowthModifier(this);
			}
		}
	}
}

/*
 * Loads a headquarters visuals config: scalar values are copied, and the tech tree category is
 * resolved by name. Each price modifier model becomes a PriceModifier whose category names resolve
 * to BuildingCategory assets.
 */
using System;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(HeadquartersVisualsConfig))]
	public class CCHeadquartersVisualsConfigModel : CCSingleSOModel<HeadquartersVisualsConfig>
	{
		public int visualizationIndex;
		public int tier;
		public string techTreeCategory;
		public double cost;
		public int requiredUnlocks;
		public PriceModifierModel[] priceModifiers;

		[Serializable]
		public class PriceModifierModel
		{
			public string groupName;
			public string[] categories;
			public float modifier;

			public HeadquartersVisualsConfig.PriceModifier Get() =>
				new HeadquartersVisualsConfig.PriceModifier()
				{
					groupName = groupName,
					categories = categories.Select(ContentCreationUtil.ResolveGameDataAsset<BuildingCategory>).ToList(),
					modifier = modifier
				};
		}

		public override void LoadData()
		{
			obj.visualizationIndex = this.visualizationIndex;
			obj.tier = tier;
			obj.techTreeCategory = ContentCreationUtil.ResolveGameDataAsset<TechTreeCategory>(techTreeCategory);
			obj.cost = cost;
			obj.requiredUnlocks = requiredUnlocks;
			// priceModifiers, and each modifier's categories, must be non-null, because Select
			// throws on a null source.
			obj.priceModifiers = this.priceModifiers.Select(m => m.Get()).ToArray();
		}
	}
}

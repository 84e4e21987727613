/*
 * Loads a SettlementTier. The name, id, threshold range, house capacity and efficiency are copied
 * as they are. Each needed product entry goes through RandomProductAmountModel.Get, which resolves
 * the product name to a ProductDefinition.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementTier))]
	public class CCSettlementTierModel : CCSingleSOModel<SettlementTier>
	{
		public class RandomProductAmountModel
		{
			public string product;
			public RangedInt amountRange;

			/// <summary>
			/// The amount range is copied as given; only the product name needs a lookup.
			/// </summary>
			public SettlementTier.RandomProductAmount Get()
			{
				return new SettlementTier.RandomProductAmount()
				{
					product = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(product),
					amountRange = amountRange
				};
			}
		}

		#region Fields

		public string tierName;
		public int tierId;
		public int placedShopsCount = 1;
		public RandomProductAmountModel[] neededProducts;
		public RangedInt threshold;
		public int houseCapacityPerTile = 1000;
		public float efficiency = 1f;

		#endregion

		public override void LoadData()
		{
			obj.tierName = tierName;
			obj.tierId = tierId;
			// Needed products keep their data order, one converted entry per model.
			obj.neededProducts = neededProducts.Select(p => p.Get()).ToArray();
			obj.threshold = threshold;
			obj.houseCapacityPerTile = houseCapacityPerTile;
			obj.efficiency = efficiency;
		}
	}
}

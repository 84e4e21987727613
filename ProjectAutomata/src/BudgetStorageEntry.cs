/*
 * Shop entry that charts the active player's stored amount per product and shop over the range,
 * counted as plain amounts.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetStorageEntry : BudgetShopEntry
	{
		public BudgetStorageEntry(string name, Color color, SVGAsset icon, List<Shop> shops, List<ProductDefinition> products) : base(name, color, icon, shops, products)
		{
			_entryType = EntryType.Amount;
		}

		public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return shop.GetStorageRanged(Player.activeActor, def, fromDate, toDate, preAlloc);
		}
	}
}

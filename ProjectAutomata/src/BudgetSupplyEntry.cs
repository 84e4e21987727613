/*
 * Shop entry that charts GetSoldCountRanged results for the active player per product and shop,
 * shown as plain integer amounts.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetSupplyEntry : BudgetShopEntry
	{
		public BudgetSupplyEntry(string name, Color color, SVGAsset icon, List<Shop> shops, List<ProductDefinition> products) : base(name, color, icon, shops, products)
		{
			_entryType = EntryType.Amount;
		}
		
		public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return shop.GetSoldCountRanged(Player.activeActor, def, fromDate, toDate, preAlloc);
		}
	}
}

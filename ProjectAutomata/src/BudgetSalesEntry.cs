/*
 * Shop entry that charts the active player's sales figures per product and shows its total as
 * currency rather than a plain integer.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetSalesEntry : BudgetShopEntry
	{
		public BudgetSalesEntry(string name, Color color, SVGAsset icon, List<Shop> shops, List<ProductDefinition> products) : base(name, color, icon, shops, products)
		{
			_entryType = EntryType.Currency;
		}

		public override string FormatData(float data)
		{
			return Currency.ToString(data);
		}

		public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			// Sales are read for Player.activeActor, so the numbers follow whichever actor is
			// active when SetDataRange runs.
			return shop.GetSalesFiguresRanged(Player.activeActor, def, fromDate, toDate, preAlloc);
		}
	}
}

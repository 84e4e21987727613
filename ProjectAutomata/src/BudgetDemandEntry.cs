/*
 * Shop entry that charts each shop's demand per product over the range as plain amounts. It uses
 * the integer formatting it inherits from BudgetShopEntry.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{

	public class BudgetDemandEntry : BudgetShopEntry
	{
		public BudgetDemandEntry(string name, Color color, SVGAsset icon, List<Shop> shops, List<ProductDefinition> products) : base(name, color, icon, shops, products)
		{
			_entryType = EntryType.Amount;
		}
		
		public override List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return shop.GetDemandRanged(def, fromDate, toDate, preAlloc);
		}
	}
}

/*
 * Recipe-user entry whose per-product figures come from each recipe user's produced amounts in the
 * range.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
	public class ProducedAmountBudgetViewModelEntry : RecipeUserBudgetViewModelEntry
	{
		public ProducedAmountBudgetViewModelEntry(string name, Color color, SVGAsset icon, List<ProductDefinition> products, List<Shop> shops) : base(name, color, icon, products, shops)
		{
		}

		protected override List<ProductInfoCollection.SaleInfo> GetInfo(RecipeUser recipeUser, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return recipeUser.GetProducedRanged(product, fromDate, toDate, preAlloc);
		}
	}
}

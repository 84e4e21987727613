/*
 * Base for entries that total production figures. The product list is fixed in the constructor.
 * SetDataRange queries every recipe user known to ProductionStatsTracker for each product through
 * the subclass's GetInfo, writing into one pooled list. It sums amounts into the total and a
 * pooled per-day dictionary, then turns the dictionary into x-sorted points. Shops only choose
 * products here. Recipe users are not filtered by shop.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class RecipeUserBudgetViewModelEntry : BudgetViewModelEntry
	{
		public RecipeUserBudgetViewModelEntry(string name, Color color, SVGAsset icon, List<ProductDefinition> products, List<Shop> shops)
		{
			this._name = name;
			this._color = color;
			this._icon = icon;
			this.products = new List<ProductDefinition>();

			// Explicit products win. Otherwise every product sold by the shops is used, and
			// a product sold by several shops is listed once.
			if (products != null)
			{
				foreach (ProductDefinition product in products)
				{
					this.products.Add(product);
				}
			}
			else if (shops != null)
			{
				foreach (Shop shop in shops)
				{
					foreach (ProductDefinition product in shop.sold)
					{
						if (!this.products.Contains(product))
						{
							this.products.Add(product);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fixed at construction. An empty list makes SetDataRange produce a zero total and no
		/// points.
		/// </summary>
		public List<ProductDefinition> products { get; }

		public override List<Vector2> historicalData => _historicalData;

		readonly List<Vector2> _historicalData = new List<Vector2>();

		public override void SetDataRange(GameDate fromDate, GameDate toDate)
		{
			_aggregatedData = 0;
			// Unlike the shop entries, no (0,0) starting point is added when the range starts at
			// day 0.
			_aggregatedDataString = string.Empty;
			
			_historicalData.Clear();

			Dictionary<int, int> historicalData = DictionaryPool<int, int>.Get();

			List<ProductInfoCollection.SaleInfo> saleInfos = ListPool<ProductInfoCollection.SaleInfo>.Get();

			foreach (ProductDefinition product in this.products)
			{
				foreach (RecipeUser recipeUser in ManagerBehaviour<ProductionStatsTracker>.instance.recipeUsers)
				{
					// The pooled list is shared across all pairs, so it is cleared before each
					// GetInfo call, whose return value is ignored.
					saleInfos.Clear();
					GetInfo(recipeUser, product, fromDate, toDate, saleInfos);

					foreach (ProductInfoCollection.SaleInfo saleInfo in saleInfos)
					{
						int day = saleInfo.date.CountDays();

						int v;

						historicalData.TryGetValue(day, out v);
						// Example: two recipe users producing 4 and 5 on day 30 give the point
						// (30, 9) and add 9 to the total.
						historicalData[day] = v + saleInfo.amount;
						
						this._aggregatedData += saleInfo.amount;
					}
					
				}
			}

			foreach (var kvp in historicalData)
			{
				_historicalData.Add(new Vector2(kvp.Key, kvp.Value));
			}

			_historicalData.Sort((v1, v2) => v1.x.CompareTo(v2.x));
			
			ListPool<ProductInfoCollection.SaleInfo>.Return(saleInfos);
			DictionaryPool<int, int>.Return(historicalData);
			
			// The total is formatted after the pools are returned, since it lives in a field, and
			// truncates toward zero.
			_aggregatedDataString = FormatData((float) _aggregatedData);
		}

		protected abstract List<ProductInfoCollection.SaleInfo> GetInfo(RecipeUser recipeUser, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null);

		public override string FormatData(float data)
		{
			return ((int)data).ToString();
		}
	}
}

/*
 * Base for entries drawn from shop figures. SetDataRange walks every shop and every product from
 * GetProducts, and has the subclass's GetRangedData fill one pooled SaleInfo list. Each amount is
 * added to the total and to a pooled per-day dictionary. The per-day sums then become x-sorted
 * points. Pooled objects are returned at the end.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class BudgetShopEntry : BudgetViewModelEntry
	{
		public override List<Vector2> historicalData => _historicalData;

		protected List<Shop> _shops;
		protected List<ProductDefinition> _products;

		protected List<Vector2> _historicalData = new List<Vector2>();

		protected BudgetShopEntry(string name, Color color, SVGAsset icon, List<Shop> shops, List<ProductDefinition> products)
		{
			_name = name;
			_color = color;
			_icon = icon;
			_shops = shops;
			_products = products;
		}

		public override void SetDataRange(GameDate fromDate, GameDate toDate)
		{
			_aggregatedData = 0;

			_historicalData.Clear();

			if (fromDate.CountDays() <= 0)
			{
				_historicalData.Add(new Vector2(0, 0));
			}

			Dictionary<int, int> historicalData = DictionaryPool<int, int>.Get();

			List<ProductInfoCollection.SaleInfo> saleInfos = ListPool<ProductInfoCollection.SaleInfo>.Get();

			foreach (Shop shop in _shops)
			{
				foreach (ProductDefinition product in GetProducts(shop))
				{
					// The one pooled list is reused for every shop and product pair, so it is
					// cleared before each fill.
					saleInfos.Clear();
					// The return value is ignored. Only what the override writes into saleInfos is
					// counted.
					GetRangedData(shop, product, fromDate, toDate, saleInfos);

					foreach (ProductInfoCollection.SaleInfo saleInfo in saleInfos)
					{
						int day = saleInfo.date.CountDays();

						_aggregatedData += saleInfo.amount;

						int v = 0;

						historicalData.TryGetValue(day, out v);
						// Example: two shops each reporting 3 on day 12 give the point (12, 6) and
						// add 6 to the total.
						historicalData[day] = v + saleInfo.amount;
					}
				}
			}

			foreach (var kvp in historicalData)
			{
				_historicalData.Add(new Vector2(kvp.Key, kvp.Value));
			}

			_historicalData.Sort((v1, v2) => v1.x.CompareTo(v2.x));

			_aggregatedDataString = FormatData((float)_aggregatedData);

			// Both pooled objects are returned only after their contents have been copied into
			// fields.
			DictionaryPool<int, int>.Return(historicalData);
			ListPool<ProductInfoCollection.SaleInfo>.Return(saleInfos);
		}

		public virtual IEnumerable<ProductDefinition> GetProducts(Shop shop)
		{
			// A null or empty product list means every product the shop sells.
			if (this._products == null || this._products.Count == 0)
			{
				return shop.sold;
            }

			return this._products;
        }

        public override string FormatData(float aggregatedData)
		{
			// The total is truncated toward zero: 12.9 shows as "12".
			return ((int)aggregatedData).ToString();
		}

		public abstract List<ProductInfoCollection.SaleInfo> GetRangedData(Shop shop, ProductDefinition def, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null);
	}
}

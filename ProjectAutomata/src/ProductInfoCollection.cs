/*
 * Records sale amounts per product as dated entries in a time tree, then sums or lists them over
 * date ranges, and removes ranges for one product or for all. For saving, the dictionary is
 * flattened into three parallel arrays plus a "|"-joined name string. After loading, those arrays
 * are read back into new trees keyed by the product assets looked up by name.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
[SavegameSpecialSerialized]
public class ProductInfoCollection {
	public struct SaleInfo {
		public GameDate date;
		public int amount;
	}

	private Dictionary<ProductDefinition, TimeTree<SaleInfo>> _data = new Dictionary<ProductDefinition, TimeTree<SaleInfo>>();

	/// <summary>
	/// The first sale of a product creates its tree, and later sales are added to that same tree
	/// under their date.
	/// </summary>
	public void Add(ProductDefinition product, int amount, GameDate date) {
		if (!_data.TryGetValue(product, out var productData)) {
			productData = new TimeTree<SaleInfo>();
			_data[product] = productData;
		}
		productData.Add(date, new SaleInfo {amount = amount, date = date});
	}

	public void Remove(ProductDefinition product, GameDate from, GameDate to) {
		if (!_data.TryGetValue(product, out var productData)) {
			return;
		}
		productData.RemoveRange(from, to);
	}
	
	public void Remove(GameDate from, GameDate to) {
		foreach (var productData in _data.Values) {
			productData.RemoveRange(from, to);
		}
	}
	
	/// <summary>
	/// Returns 0 for a product never recorded; otherwise it adds up the amounts of the entries in
	/// the range and hands the list back to ListPool.
	/// </summary>
	public int GetProductInfo(ProductDefinition product, GameDate fromDate, GameDate toDate) {
		if (!_data.TryGetValue(product, out var productData)) {
			return 0;
		}
		
		var result = productData.GetInRange(fromDate, toDate);
		int count = 0;
		
		foreach (var saleInfo in result) {
			count += saleInfo.amount;
		}
		
		ListPool<SaleInfo>.Return(result);
		
		return count;
	}
	
	[CanBeNull]
	public List<SaleInfo> GetInRange(ProductDefinition product, GameDate fromDate, GameDate toDate, List<SaleInfo> preAlloc = null) {
		// Unlike GetProductInfo, an unknown product gives null here rather than zero or an empty
		// list.
		if (!_data.TryGetValue(product, out var productData)) {
			return null;
		}
		return productData.GetInRange(fromDate, toDate, preAlloc);
	}

	[SavegameSerialized] private ushort[] days;
	[SavegameSerialized] private ushort[] amounts;
	[SavegameSerialized] private ushort[] productIds;
	[SavegameSerialized] private string products;

	public void OnSavegameSerialize() {
		int count = 0;
		
		foreach (var productData in _data) {
			count += productData.Value.count;
		}
		
		days = new ushort[count];
		amounts = new ushort[count];
		productIds = new ushort[count];

		// productId is the product's position in dictionary enumeration, which matches its
		// position in the joined name string below. Example: product A with two sales and B with
		// one give productIds [0, 0, 1] and products "A|B".
		ushort productId = 0;
		int itemId = 0;
		foreach (var productData in _data) {
			SavegamePrefabIdentifier.Create(productData.Key);
			
			foreach (var itemData in productData.Value) {
				days[itemId] = (ushort)itemData.Key.CountDays();
				amounts[itemId] = (ushort)itemData.Value.amount;
				productIds[itemId] = productId;
				itemId += 1;
			}

			productId++;
		}

		products = string.Join("|", _data.Keys.Select(pd => pd.name));
	}

	public void AfterSavegameLoad() {
		// Reading only up to the shortest array keeps the three arrays index-aligned even if their
		// lengths differ.
		int count = Mathf.Min(days.Length, amounts.Length, productIds.Length);
		var productNames = products.Split(new[] {"|"}, System.StringSplitOptions.RemoveEmptyEntries);
		
		for (int i = 0; i < count; i++) {
			var product = GameData.instance.GetAsset<ProductDefinition>(productNames[productIds[i]]);
			if (!_data.TryGetValue(product, out var productData)) {
				productData = new TimeTree<SaleInfo>();
				_data[product] = productData;
			}
			// Rebuilds each date by counting days from the minimum date, the reverse of CountDays
			// when saving, which counts the minimum date as day 1.
			var date = GameDate.MIN_DATE.AddDays(days[i] - 1);
			productData.Add(date, new SaleInfo {date = date, amount = amounts[i]});
		}
	}
}
}

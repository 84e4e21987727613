/*
 * Holds amounts of products as a list of pooled Product entries, one per definition, found by a
 * linear scan. Adds merge into the existing entry, and an entry whose amount reaches zero goes
 * back to the Product pool. Lists themselves are pooled, and returning a list clears it, which
 * also returns its entries.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ProjectAutomata
{

	[System.Serializable, SavegameSpecialSerialized]
	public class ProductList : IEnumerable<Product>
	{
		/// <summary>
		/// Clearing on return means a pooled list comes back empty and its Product entries go back
		/// to their own pool.
		/// </summary>
		private static   ObjectPool<ProductList> _pool = new ObjectPool<ProductList>(()=>new ProductList(), l=>l.Clear());
		[SavegameSerialized]
		public           List<Product>			 entries = new List<Product>(16);

		public ProductList() {}
		public ProductList(ProductList lst)					{foreach (Product p in lst) {Add (p.definition, p.amount);} }
		public ProductList(IEnumerable<Product> products)	{foreach (Product p in products) {Add (p.definition, p.amount);} }

		public static ProductList 			GetPooled()							=>_pool.Get();
		public static void 					ReturnPooled(ProductList lst)		=>_pool.Return(lst);

		public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> productList)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				productList.Add(entries[i].definition);
			}
			return productList;
		}

		/// <summary>
		/// A null definition sums every entry; for example, entries {A:3, B:2} give 5 for null and
		/// 3 for A.
		/// </summary>
		public int Count(ProductDefinition definition = null)
		{
			int count = 0;
			foreach(var e in entries)
			{
				if (definition == null || e.definition == definition)
				{count += e.amount;}
			}
			return count;
		}

		public void Add(ProductDefinition definition, int amount) 
		{
			_Add(definition, amount);
		}
		public void Add(ProductList products) 
		{
			foreach (Product p in products) 
			{
				_Add(p.definition, p.amount);
			}	
		}
		public void Add(List<Product> products) 
		{
			// A null list is skipped without error.
			if (products == null) return;	
			foreach (Product p in products) 
			{
				_Add(p.definition, p.amount);
			}	
		}

		public void Remove(ProductDefinition definition, int amount)
		{
			var entry	= GetEntry(definition, false);
			if (entry == null)
				return;
			// Amounts clamp at zero instead of going negative. Removing 5 from 3 leaves 0, which
			// removes the entry and returns it to the Product pool.
			entry.amount = Mathf.Max(entry.amount - amount, 0);
			if (entry.amount == 0) {
				entries.Remove(entry);
				Product.Return(entry);
			}
		}

		public void Clear()
		{
			foreach (var e in entries)
			{
				Product.Return(e);
			}
			entries.Clear();
		}

		public bool Contains(ProductDefinition productDefinition) 
		{
			return GetEntry(productDefinition, false) != null;
		}

		/// <summary>
		/// Returns the struct enumerator so a foreach over a ProductList avoids boxing; the
		/// explicit interface versions below serve IEnumerable callers.
		/// </summary>
		public List<Product>.Enumerator GetEnumerator()
		{
			return entries.GetEnumerator();
		}

		/// <summary>
		/// With createNew, the default, a missing definition gets a fresh pooled entry appended.
		/// Callers that only query must pass false, as Contains and Remove do.
		/// </summary>
		public Product GetEntry(ProductDefinition definition, bool createNew = true)
		{
			Product entry = null;
			foreach(var v in entries)
			{
				if (v._definition == definition)
				{entry = v;break;}
			}
			if (entry == null && createNew)
			{
				entry = Product.GetPooled(definition);
				entries.Add (entry);
			}
			return entry;
		}

		private void _Add(ProductDefinition definition, int amount)
		{
			// A zero amount returns early so no empty entry is created; other amounts, negative
			// ones included, are added as they are.
			if (amount == 0) return;
			Product entry	= GetEntry(definition);
			entry.amount	+= amount;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return entries.GetEnumerator();
		}
		IEnumerator<Product> IEnumerable<Product>.GetEnumerator()
		{
			return entries.GetEnumerator();
		}
	}
}

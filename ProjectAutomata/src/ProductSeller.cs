/*
 * Base for buildings that sell products. Prices come from the global market, scaled by a markup or
 * markdown. Once the building is built, the products offered to logistics come from the initial
 * list, and then from storage each frame while sellEverythingInStorage is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
public abstract class ProductSeller : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IProductSeller {
	protected LazyComponentRef<IProductStorage> _storage;
	
	public float saleMarkup = 1.25f;
	public float purchaseMarkdown = 0.75f;
	public bool sellEverythingInStorage = true;

	[FormerlySerializedAs("soldProducts")]
	public ProductList initialProducts;
	/// <summary>
	/// Scratch list reused by each logistics update and cleared afterwards.
	/// </summary>
	private List<ProductDefinition> _products = new List<ProductDefinition>();

	public IProductStorage storage {
		get {
			return _storage.Get(this);
		}
	}

	/// <summary>
	/// With the default markup, a market price of 100 sells for 125; with the default markdown, the
	/// same product is bought for 75.
	/// </summary>
	public virtual float GetSalePrice(ProductDefinition product, IActor actor) {
		return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, actor) * saleMarkup;
	}
	
	public virtual float GetPurchasePrice(ProductDefinition product, IActor actor) {
		return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, actor) * purchaseMarkdown;
	}

	public virtual void OnBuilt(Building building) {
		InitializeSoldProducts();

		// With exactly one initial product, every manual destination slot is set to it; with more
		// products, the slots are left unchanged.
		if (initialProducts.entries.Count == 1) {
			var mdm = GetComponent<ManualDestinationManager>();
			if (mdm) {
				foreach (var slot in mdm.slots) {
					slot.product = initialProducts.entries[0].definition;
				}
			}
		}
	}

	public virtual void InitializeSoldProducts() {
		foreach (var product in initialProducts) {
			storage.Put(product.definition, product.amount, null);
		}
		
		initialProducts.WriteAvailableProducts(_products);
		logistics.UpdateLogistics(null, _products);
		_products.Clear();
	}

	protected virtual void Update() {
		if (sellEverythingInStorage)
			UpdateOutgoingProductsFromStorage();
	}

	private void UpdateOutgoingProductsFromStorage() {
		storage.WriteAvailableProducts(_products);
		logistics.UpdateLogistics(null, _products);
		_products.Clear();
	}
}
}

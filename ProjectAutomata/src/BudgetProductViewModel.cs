/*
 * Drives a three-level drill-down for sales budgets: product category, then product, then a shop
 * selling it. Each Select method toggles, so passing the current selection clears it and goes back
 * up one level. It then rebuilds the single collection for the shops and products now in scope,
 * calls UpdateEntries and raises OnModelSelected. Setting an entry's selected flag fills or
 * empties its child list: a category gets its products and a product gets the shops that sell it.
 * LoadData must run first to gather the shops, products and categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetProductInfoViewModel : BudgetProductScreenBase
	{
		private BudgetProductInfoViewModel.BudgetProductCategoryViewModel _selectedCategory;
		private BudgetProductInfoViewModel.BudgetShopViewModel _selectedShop;
		private BudgetProductInfoViewModel.BudgetProductViewModel _selectedProduct;

		public void SelectCategory(BudgetProductInfoViewModel.BudgetProductCategoryViewModel productCategory)
		{
			// Clicking the already selected category again turns the argument into null, which
			// deselects it.
			productCategory = ((this._selectedCategory != productCategory) ? productCategory : null);
			// ChangeSelection returns its second argument, so the cast only recovers the same
			// category or null.
			this._selectedCategory = (this.ChangeSelection(this._selectedCategory, productCategory) as BudgetProductInfoViewModel.BudgetProductCategoryViewModel);
			this._collections.Clear();
			if (this._selectedCategory == null)
			{
				// Dropping the category also drops the deeper product and shop references, so the
				// view falls back to every shop and every product.
				this._selectedProduct = null;
				this._selectedShop = null;
				this.AddProductEntries(this._shops, this.mainCollectionName, this._products);
			}
			else
			{
				// Only the selected category's products are kept. For example, with
				// mainCollectionName "Sales" and category "Food", the title becomes "Sales :
				// Food".
				this.AddProductEntries(this._shops, this.mainCollectionName + " : " + this._selectedCategory.name, ((IEnumerable<BudgetProductInfoViewModel.BudgetProductViewModel>)this._selectedCategory.budgetProducts).Select((BudgetProductInfoViewModel.BudgetProductViewModel bp) => bp.model).ToList<ProductDefinition>());
			}
			this.UpdateEntries();
			this.OnModelSelected.Invoke(this._collections);
		}

		public void SelectProduct(BudgetProductInfoViewModel.BudgetProductViewModel product)
		{
			// Toggle, as in SelectCategory. This method reads _selectedCategory.name, so a
			// category must already be selected.
			product = ((this._selectedProduct != product) ? product : null);
			this._selectedProduct = (this.ChangeSelection(this._selectedProduct, product) as BudgetProductInfoViewModel.BudgetProductViewModel);
			this._collections.Clear();
			if (this._selectedProduct == null)
			{
				this._selectedShop = null;
				// Deselecting a product returns to the category scope with all shops.
				this.AddProductEntries(this._shops, this.mainCollectionName + " : " + this._selectedCategory.name, ((IEnumerable<BudgetProductInfoViewModel.BudgetProductViewModel>)this._selectedCategory.budgetProducts).Select((BudgetProductInfoViewModel.BudgetProductViewModel bp) => bp.model).ToList<ProductDefinition>());
			}
			else
			{
				// The product's shops list was filled when its selected flag became true, so only
				// shops that sell this product are included.
				this.AddProductEntries(this._selectedProduct.shops.Select((BudgetProductInfoViewModel.BudgetShopViewModel bs) => bs.model).ToList<Shop>(), this.mainCollectionName + " : " + this._selectedProduct.name, new List<ProductDefinition>
				{
					this._selectedProduct.model
				});
			}
			this.UpdateEntries();
			this.OnModelSelected.Invoke(this._collections);
		}

		public void SelectShop(BudgetProductInfoViewModel.BudgetShopViewModel shop)
		{
			// Toggle. Both branches read _selectedProduct, so a product must already be selected.
			shop = ((this._selectedShop != shop) ? shop : null);
			this._selectedShop = (this.ChangeSelection(this._selectedShop, shop) as BudgetProductInfoViewModel.BudgetShopViewModel);
			this._collections.Clear();
			if (this._selectedShop == null)
			{
				this.AddProductEntries(this._selectedProduct.shops.Select((BudgetProductInfoViewModel.BudgetShopViewModel bs) => bs.model).ToList<Shop>(), this.mainCollectionName + " : " + this._selectedProduct.name, new List<ProductDefinition>
				{
					this._selectedProduct.model
				});
			}
			else
			{
				// Narrowest scope: one shop and one product, with a three-part title such as
				// "Sales : Bread : Bakery (Town)".
				this.AddProductEntries(new List<Shop>
				{
					shop.model
				}, this.mainCollectionName + " : " + this._selectedProduct.name + " : " + this._selectedShop.name, new List<ProductDefinition>
				{
					this._selectedProduct.model
				});
			}
			this.UpdateEntries();
			this.OnModelSelected.Invoke(this._collections);
		}

		public override void LoadData()
		{
			// Flattens the shops of every settlement into one list. NeedsReload later compares
			// against this list's count.
			this._shops = ManagerBehaviour<SettlementManager>.instance.settlements.SelectMany((SettlementBase s) => s.buildings.shops).ToList<Shop>();
			this._products = GameData.instance.GetAssets<ProductDefinition>(null);
			this.productCategories.Clear();
			// Each element is cast to ProductCategory by the foreach. An element of another
			// DataCategory type would throw InvalidCastException.
			var assetsRO = GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories");
			foreach (ProductCategory c in assetsRO)
			{
				// Each category view model receives only its own products and the live settlements
				// list, which it uses later to find shops.
				this.productCategories.Add(new BudgetProductInfoViewModel.BudgetProductCategoryViewModel(c, GameData.instance.GetAssets<ProductDefinition>(c, null), ManagerBehaviour<SettlementManager>.instance.settlements));
			}
			// The first view is unfiltered: all shops and all products.
			this.AddProductEntries(this._shops, this.mainCollectionName, this._products);
		}

		public override bool NeedsReload()
		{
			// Reload is needed when nothing has been built yet or when the total shop count has
			// changed. A shop removed and another added in the same interval leaves the count
			// equal and is not detected.
			return this._collections.Count == 0 || this._shops.Count != ManagerBehaviour<SettlementManager>.instance.settlements.SelectMany((SettlementBase s) => s.buildings.shops).Count<Shop>();
		}

		public List<BudgetProductInfoViewModel.BudgetProductCategoryViewModel> productCategories = new List<BudgetProductInfoViewModel.BudgetProductCategoryViewModel>();

		private List<Shop> _shops = new List<Shop>();

		private List<ProductDefinition> _products = new List<ProductDefinition>();

		/// <summary>
		/// budgetProducts is empty until the category is selected.
		/// </summary>
		public class BudgetProductCategoryViewModel : BaseBudgetPanelScreen.ISelectableEntry
		{
			public BudgetProductCategoryViewModel(ProductCategory category, List<ProductDefinition> products, List<SettlementBase> settlements)
			{
				this._category = category;
				this._products = products;
				this._settlements = settlements;
				this.budgetProducts = new List<BudgetProductInfoViewModel.BudgetProductViewModel>();
			}

			public string name
			{
				get
				{
					if (this._category != null)
					{
						return this._category.categoryName;
					}
					return null;
				}
			}

			public SVGAsset icon
			{
				get
				{
					if (this._category == null)
					{
						return null;
					}
					return (SVGAsset)this._category.svgIcon;
				}
			}

			public List<BudgetProductInfoViewModel.BudgetProductViewModel> budgetProducts { get; private set; }

			public bool selected
			{
				get
				{
					return this._selected;
				}
				set
				{
					this._selected = value;
					// Every time the flag is set, the list is cleared and new product view models
					// are built. Reselecting therefore discards the old products and their
					// selected states.
					this.budgetProducts.Clear();
					if (this._selected)
					{
						this.budgetProducts = this._products.Select((ProductDefinition pr) => new BudgetProductInfoViewModel.BudgetProductViewModel(pr, this._settlements)).ToList<BudgetProductInfoViewModel.BudgetProductViewModel>();
					}
				}
			}

			private readonly ProductCategory _category;

			private readonly List<ProductDefinition> _products;

			private readonly List<SettlementBase> _settlements;

			private bool _selected;
		}

		public class BudgetProductViewModel : BaseBudgetPanelScreen.ISelectableEntry
		{
			public List<BudgetProductInfoViewModel.BudgetShopViewModel> shops { get; private set; }

			public string name
			{
				get
				{
					ProductDefinition model = this.model;
					if (model == null)
					{
						return null;
					}
					return model.productName;
				}
			}

			public SVGAsset icon
			{
				get
				{
					ProductDefinition model = this.model;
					if (model == null)
					{
						return null;
					}
					return model.svgIcon;
				}
			}

			public ProductDefinition model { get; }

			public BudgetProductViewModel(ProductDefinition definition, List<SettlementBase> settlements)
			{
				this.model = definition;
				this._settlements = settlements;
				this.shops = new List<BudgetProductInfoViewModel.BudgetShopViewModel>();
			}

			public bool selected
			{
				get
				{
					return this._selected;
				}
				set
				{
					this._selected = value;
					this.shops.Clear();
					if (this._selected)
					{
						// Scans every shop in every settlement and keeps those whose sold list
						// contains this product.
						this.shops = (from sh in this._settlements.SelectMany((SettlementBase set) => set.buildings.shops)
						where sh.sold.Contains(this.model)
						select new BudgetProductInfoViewModel.BudgetShopViewModel(sh)).ToList<BudgetProductInfoViewModel.BudgetShopViewModel>();
					}
				}
			}

			private readonly List<SettlementBase> _settlements;

			private bool _selected;
		}

		public class BudgetShopViewModel : BaseBudgetPanelScreen.ISelectableEntry
		{
			public string name
			{
				get
				{
					// When model is null, both null-conditional parts yield null and the name
					// becomes " ()".
					return this.model?.buildingName + " (" + this.model?.settlement.settlementName + ")";
				}
			}

			public SVGAsset icon
			{
				get
				{
					Shop model = this.model;
					if (model == null)
					{
						return null;
					}
					return (SVGAsset)model.building.svgIcon;
				}
			}

			public Shop model { get; }

			public BudgetShopViewModel(Shop shop)
			{
				this.model = shop;
			}

			public bool selected { get; set; }
		}
	}
}

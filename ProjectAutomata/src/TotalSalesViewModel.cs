/*
 * Builds the total-sales budget view as a drill-down from all settlements to one settlement, one
 * shop and one product. LoadData wraps every settlement in a view model sorted by name and caches
 * the full shop list. It then fills _collections with a sales set covering all shops plus one
 * colored entry per settlement. Each Select method toggles its level, because picking the selected
 * item again deselects it. It then rebuilds _collections as a sales set for the current scope plus
 * the entries of the next level down, calls UpdateEntries, and raises OnModelSelected. Selecting a
 * shop needs a selected settlement and selecting a product needs a selected shop, because those
 * paths read the parent selection directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [LocalizedType]
    public class TotalSalesViewModel : BudgetProductScreenBase {

        /// <summary>
        /// The model for a shop in a settlement.
        /// </summary>
        public class BudgetShopViewModel : BaseBudgetPanelScreen.ISelectableEntry {

            /// <summary>
            /// The shop name.
            /// </summary>
            public string shopName => model?.buildingName;

            /// <summary>
            /// The icon for the shop in the list.
            /// </summary>
            public SVGImporter.SVGAsset icon => model?.building.svgIcon;

            /// <summary>
            /// Reference to the actual shop.
            /// </summary>
            public Shop model { get; }

            private bool _selected = false;

            /// <summary>
            /// Products sold by the shop. Populated when the shop is selected.
            /// </summary>
            public List<BudgetProductViewModel> productsSold { get; } = new List<BudgetProductViewModel>();

            /// <summary>
            /// Assigning through the setter leaves productsSold cleared, the same state a later
            /// deselect produces.
            /// </summary>
            public BudgetShopViewModel(Shop shop) {
                model = shop;
                selected = false;
            }

            /// <inheritdoc />
            public bool selected {
                get => _selected;
                set {
                    _selected = value;

                    // The list is cleared on every assignment, so selecting twice rebuilds fresh
                    // product view models instead of appending duplicates.
                    productsSold.Clear();
                    // Example: a shop selling three products gets three new, unselected product
                    // view models in model.sold order.
                    if (_selected)
                        foreach (var productDefinition in model.sold)
                            productsSold.Add(new BudgetProductViewModel(productDefinition));
                }
            }
        }

        /// <summary>
        /// The model for a product.
        /// </summary>
        public class BudgetProductViewModel : BaseBudgetPanelScreen.ISelectableEntry {
            /// <summary>
            /// The product name.
            /// </summary>
            public string productName => model?.productName;

            /// <summary>
            /// The product icon.
            /// </summary>
            public SVGImporter.SVGAsset productIcon => model?.svgIcon;

            /// <summary>
            /// Reference to the actual product.
            /// </summary>
            public ProductDefinition model { get; }

            public BudgetProductViewModel(ProductDefinition product) {
                model = product;
            }

            public bool selected { get; set; }

        }

        /// <summary>
        /// The model for a settlement.
        /// </summary>
        public class BudgetSettlementViewModel : BaseBudgetPanelScreen.ISelectableEntry {
            /// <summary>
            /// The settlement name.
            /// </summary>
            public string settlementName => model?.settlementName;

            /// <summary>
            /// Reference to the actual settlement.
            /// </summary>
            public SettlementBase model { get; }

            /// <summary>
            /// The icon to display in the list view.
            /// </summary>
            public SVGImporter.SVGAsset icon { get; }

            private bool _selected = false;
            
            /// <summary>
            /// List of shops this settlement is comprised of.
            /// Populated when the settlement is selected.
            /// </summary>
            public List<BudgetShopViewModel> shops { get; } = new List<BudgetShopViewModel>();

            /// <summary>
            /// The constructor leaves selected untouched, so shops stays the empty list from its
            /// initializer until the settlement is selected.
            /// </summary>
            public BudgetSettlementViewModel(SettlementBase settlement, SVGImporter.SVGAsset icon) {
                model = settlement;
                this.icon = icon;
            }

            /// <inheritdoc />
            public bool selected {
                get => _selected;
                set {
                    _selected = value;
                    // As with shops, every assignment clears the list, and selecting refills it
                    // with new, unselected shop view models from the settlement's buildings.
                    shops.Clear();
                    if (_selected)
                        foreach (Shop shop in model.buildings.shops)
                            shops.Add(new BudgetShopViewModel(shop));
                }
            }
        }

        /// <summary>
        /// Serializable display settings for one budget category: name, color, icon and entry type.
        /// </summary>
        [Serializable]
        public class CategoryInfo {
            public string name;
            public Color color;
            public SVGImporter.SVGAsset icon;
            public BudgetEntryType type;
        }
        
        // The asset for settlement icons
        public SVGImporter.SVGAsset settlementIcon;
        
        /// <summary>
        /// The list of settlement ViewModels.
        /// </summary>
        public List<BudgetSettlementViewModel> settlements { get; } = new List<BudgetSettlementViewModel>();
        
        /// <summary>
        /// These three fields form the current drill-down path; clearing one level also clears
        /// every level below it.
        /// </summary>
        private BudgetSettlementViewModel _selectedSettlement = null;
        private BudgetShopViewModel _selectedShop = null;
        private BudgetProductViewModel _selectedProduct = null;

        [Header("Secondary Collections")]
        /// <summary>
        /// The colors used for the secondary collection entries. 
        /// The indices of these match between 
        /// settlements -> shops -> products
        /// </summary>
        public Color[] secondaryCollectionColors;

        /// <summary>
        /// Titles for the secondary entry collections built for settlements, shops and products.
        /// </summary>
        public string SettlementCollectionName;
        public string ShopCollectionName;
        public string ProductCollectionName;
        
        /// <summary>
        /// Shop total from the last LoadData, which NeedsReload compares against the live count.
        /// </summary>
        private int _shopCount = 0;
        /// <summary>
        /// All shops of the sorted settlements, used as the scope when no settlement is selected.
        /// </summary>
        private List<Shop> _allShops;
        
        /// <summary>
        /// Select/deselect a settlement.
        /// </summary>
        /// <param name="budgetSettlement">The settlement.</param>
        public void SelectSettlement(BudgetSettlementViewModel budgetSettlement) {
            // Passing the selected settlement again yields null. Example: select A gives A, select
            // A again gives null, select B while A is selected gives B.
            var selection = budgetSettlement == _selectedSettlement ? null : budgetSettlement;
            // The as cast yields null if ChangeSelection returns something that is not a
            // settlement view model.
            _selectedSettlement = ChangeSelection(_selectedSettlement, selection) as BudgetSettlementViewModel;

            // _collections is rebuilt rather than patched: first the sales set for the current
            // scope, then the next level's entries.
            _collections.Clear();
            // Deselecting the settlement also drops the shop and product, returning to the view
            // across all settlements.
            if (_selectedSettlement == null) {
                _selectedShop = null;
                _selectedProduct = null;
                AddProductEntries(_allShops, mainCollectionName);
                AddSettlementEntries();
            } else {
                // The title reads "<main collection name> : <settlement name>".
                AddProductEntries(_selectedSettlement.model.buildings.shops, $"{mainCollectionName} : {_selectedSettlement.model.settlementName}");
                AddShopEntries();
            }
            
            // Listeners receive the same _collections list that was just rebuilt and then updated.
            UpdateEntries();
            OnModelSelected.Invoke(_collections);
        }

        /// <summary>
        /// Select/deselect a shop.
        /// Only has function if also within a settlement.
        /// </summary>
        /// <param name="budgetShop">The shop.</param>
        public void SelectShop(BudgetShopViewModel budgetShop) {
            var selection = budgetShop == _selectedShop ? null : budgetShop;
            _selectedShop = ChangeSelection(_selectedShop, selection) as BudgetShopViewModel;

            _collections.Clear();
            // Deselecting the shop keeps the settlement and shows its shop list again, so
            // _selectedSettlement must be set here.
            if (_selectedShop == null) {
                _selectedProduct = null;
                AddProductEntries(_selectedSettlement.model.buildings.shops, $"{mainCollectionName} : {_selectedSettlement.model.settlementName}");
                AddShopEntries();
            } else {
                // The single shop is wrapped in a one-item list because AddProductEntries takes a
                // list of shops.
                AddProductEntries(new List<Shop> { _selectedShop.model }, $"{mainCollectionName} : {_selectedShop.model.buildingName}");
                AddSoldProductEntries();
            }
            
            UpdateEntries();
            OnModelSelected.Invoke(_collections);
        }

        /// <summary>
        /// Select/deselect a product.
        /// Only has function if also within a settlement and shop.
        /// </summary>
        /// <param name="product">The product.</param>
        public void SelectProduct(BudgetProductViewModel product) {
            var selection = product == _selectedProduct ? null : product;
            _selectedProduct = ChangeSelection(_selectedProduct, selection) as BudgetProductViewModel;

            _collections.Clear();
            // Deselecting shows the shop's products again. Otherwise the set stays scoped to the
            // shop, is filtered to the chosen product, and gets no secondary collection.
            if (_selectedProduct == null) {
                AddProductEntries(new List<Shop> { _selectedShop.model }, $"{mainCollectionName} : {_selectedShop.model.buildingName}");
                AddSoldProductEntries();
            } else
                AddProductEntries(new List<Shop> { _selectedShop.model }, $"{mainCollectionName} : {_selectedProduct.model.productName}", new List<ProductDefinition>{ _selectedProduct.model });
            
            UpdateEntries();
            OnModelSelected.Invoke(_collections);
        }

        private void AddSoldProductEntries() {
            // The collection starts with no entries and gains one per sold product.
            var productCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), ProductCollectionName);
            
            List<Shop> shops = new List<Shop> { _selectedShop.model };
            // Example: with 5 products and 3 colors, the entries use colors 0, 1, 2, 0, 1, so the
            // array needs at least one color for the modulo.
            for (var index = 0; index < _selectedShop.model.sold.Count; index++) {
                var product = _selectedShop.model.sold[index];
                // Each entry covers only the selected shop and only this product.
                productCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(BudgetEntryType.SALES,
                    product.productName, secondaryCollectionColors[index % secondaryCollectionColors.Length],
                    product.svgIcon, shops, new List<ProductDefinition> { product }));
            }
            _collections.Add(productCollection);
        }

        private void AddShopEntries() {
            var shopCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), ShopCollectionName);
            
            // One entry per shop in settlement order, each limited to that shop, with colors
            // cycling the same way as for products.
            for (var index = 0; index < _selectedSettlement.model.buildings.shops.Count; index++) {
                var shop = _selectedSettlement.model.buildings.shops[index];
                shopCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(BudgetEntryType.SALES,
                    shop.buildingName, secondaryCollectionColors[index % secondaryCollectionColors.Length],
                    shop.building.svgIcon, new List<Shop>{ shop }));
            }
            _collections.Add(shopCollection);
        }

        private void AddSettlementEntries() {
            var settlementCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), SettlementCollectionName);
            // Settlements are already sorted by name, so the colors follow name order; each entry
            // totals all shops of its settlement.
            for (var index = 0; index < settlements.Count; index++) {
                settlementCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(
                    BudgetEntryType.SALES,
                    settlements[index].settlementName,
                    secondaryCollectionColors[index % secondaryCollectionColors.Length],
                    settlementIcon,
                    settlements[index].model.buildings.shops));
            }
            _collections.Add(settlementCollection);
        }
        

        /// <summary>
        /// The settlement view models are rebuilt on every load, so earlier instances and their
        /// selected state are discarded.
        /// </summary>
        public override void LoadData() {
            settlements.Clear();
            foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements) 
                settlements.Add(new BudgetSettlementViewModel(settlement, settlementIcon));
            // Ordinal comparison sorts by character code, so uppercase names come before lowercase
            // ones and the order does not depend on culture.
            settlements.Sort((BudgetSettlementViewModel lhs, BudgetSettlementViewModel rhs) => string.Compare(lhs.settlementName, rhs.settlementName, StringComparison.Ordinal));
            // Shops are flattened in sorted settlement order, and each settlement's shops keep
            // their own order.
            _allShops = settlements.Select(s => s.model).SelectMany(set => set.buildings.shops).ToList();
            
            // Cached here so NeedsReload can spot added or removed shops without rebuilding.
            _shopCount = _allShops.Count;
            AddProductEntries(_allShops, mainCollectionName);
            AddSettlementEntries();
        }

        /// <summary>
        /// Example: 12 shops were cached and 13 exist now, so a reload is needed; if one shop is
        /// added and another removed, the total stays at 12 and no reload is reported.
        /// </summary>
        public override bool NeedsReload() {
            // An empty _collections means nothing has been loaded yet, so a reload is always
            // needed.
            if (_collections.Count == 0) return true;
            
            // Do a count of the shops. This is quick and dirty but should cover most cases. 
            return _shopCount != ManagerBehaviour<SettlementManager>.instance.settlements.SelectMany(s => s.buildings.shops).Count();
        }
    }
}

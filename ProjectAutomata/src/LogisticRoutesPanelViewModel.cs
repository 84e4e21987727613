/*
 * Builds one view model per product category loaded from game data in Awake, sorts them by uiOrder
 * and selects the first. Each frame every category recounts the active player's logistic requests
 * for its products and keeps only the products that have at least one request. The panel exposes
 * the selected category's product list and whether any of its products has a request. It also
 * switches the request list's layout and scrolling on or off together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Панель запросов на логистику товаров.
    /// </summary>
    public class LogisticRoutesPanelViewModel : MonoBehaviour
    {
        public LayoutGroup requestContainerLayout;
        public ScrollRect scrollRect;
        /// <summary>
        /// Filled once in Awake and kept sorted by category uiOrder. Awake indexes element 0, so
        /// game data must supply at least one product category.
        /// </summary>
        public List<ProductCategoryViewModel> categories { get; } = new List<ProductCategoryViewModel>();

        private ProductCategoryViewModel _selectedCategory;

        public AnimationSet selectionAnimationSet;

        /// <summary>
        /// Null when no category is selected. Otherwise it is the list the selected category
        /// rebuilds in its Update, so its contents change every frame.
        /// </summary>
        public List<ProductDefinition> selectedProducts
        {
            get { return _selectedCategory?.products; }
        }

        /// <summary>
        /// Queries the logistic network directly rather than reading the per-frame lists, so it
        /// also sees requests added since the last Update.
        /// </summary>
        public bool hasRequests
        {
            get
            {
                return _selectedCategory != null
                       && _selectedCategory.products.Any(p => Player.activeActor.logisticNetwork.GetRequests(p)
                           .Any());
            }
        }

        #region ViewModel constructors

        public LogisticRoutesPanelViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Clears the selection first. Passing a view model that is not in categories therefore
        /// leaves nothing selected, with every isSelected false. The animation restarts in either
        /// case.
        /// </summary>
        public void SelectCategory(ProductCategoryViewModel categoryToSelect)
        {
            _selectedCategory = null;

            foreach (ProductCategoryViewModel category in categories)
            {
                bool selected = category == categoryToSelect;
                category.isSelected = selected;
                if (selected)
                {
                    _selectedCategory = categoryToSelect;
                }
            }

            selectionAnimationSet.Restart();
        }

        /// <summary>
        /// The layout group and the scroll rect are always switched to the same state.
        /// </summary>
        public void SetRequestGroupsLayoutingEnabled(bool layoutEnabled)
        {
            requestContainerLayout.enabled = layoutEnabled;
            scrollRect.enabled = layoutEnabled;
        }

        private void UpdateCategories()
        {
            foreach (var categoryViewModel in categories)
            {
                categoryViewModel.Update();
            }
        }

        #region MonoBehaviour functions

        void Awake()
        {
            foreach (DataCategory category in GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories"))
            {
                categories.Add(new ProductCategoryViewModel(category));
            }

            // Sorts ascending by uiOrder; categories with uiOrder 3, 1, 2 end up ordered 1, 2, 3.
            categories.Sort(
                (x, y) => { return x.category.uiOrder.CompareTo(y.category.uiOrder); }
            );

            SelectCategory(categories[0]);
        }

        void Update()
        {
            UpdateCategories();
        }

        #endregion
    }


    public class ProductCategoryViewModel : SideBarCategoryViewModel
    {
        public List<ProductDefinition> products { get; } = new List<ProductDefinition>();
        private int _subElementsName;

        public ProductCategoryViewModel(DataCategory category)
        {
            this.category = category;
        }

        public DataCategory category { get; set; }
        public override string elementName { get { return category.categoryName; } }
        public override int subElementsCount { get { return _subElementsName; } }

        public override SVGImporter.SVGAsset svgIcon
        {
            get { return category.svgIcon; }
        }

        /// <summary>
        /// Rebuilds from scratch on each call. For every product in the category it fetches the
        /// requests, adds their count to the total shown as subElementsCount, and keeps the product
        /// only if the count is above zero. Example: three products with 2, 0 and 1 requests give a
        /// count of 3 and a list holding the first and third products.
        /// </summary>
        public override void Update()
        {
            products.Clear();
            _subElementsName = 0;

            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(category))
            {
                List<LogisticRequest> requests = Player.activeActor.logisticNetwork.GetRequests(product);
                _subElementsName += requests.Count;

                if (requests.Count > 0)
                {
                    products.Add(product);
                }

                // The list from GetRequests goes back to the pool once it has been counted, and no
                // reference to it is kept.
                ListPool<LogisticRequest>.Return(requests);
            }
        }
    }
}

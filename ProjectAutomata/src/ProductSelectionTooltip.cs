/*
 * Product picker with two scene instances registered statically by type. The simple one lists a
 * given array of products; the advanced one browses every product by category with a word-prefix
 * search. The static Open methods store the caller's callback and display delegates, fill the
 * lists, show the panel and pin it to an anchor. Awake builds the category list and search cache
 * once and hides the panel. Update follows the anchor and closes both pickers on a right click
 * outside UI or when the anchor is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using TMPro;
using UnityEngine;

namespace ProjectAutomata;

public class ProductSelectionTooltip : MonoBehaviour
{
    public class CategoryViewModel
    {
        public DataCategory category;

        public bool isSelected;

        public List<ProductViewModel> products = new List<ProductViewModel>();

        /// <summary>
        /// Reflects the last filter pass, since FilterCategory refills products for the current
        /// query.
        /// </summary>
        public bool hasProducts => products.Count > 0;
    }

    public class ProductViewModel
    {
        private Func<ProductDefinition, string> _tooltipGetter;

        private Func<ProductDefinition, bool> _enabledGetter;

        private Func<ProductDefinition, int> _storedGetter;

        public ProductDefinition product { get; set; }

        public SVGAsset svgIcon => product.svgIcon;

        public string tooltip
        {
            get
            {
                // Falls back to the product's name when the caller supplies no tooltip text.
                if (_tooltipGetter == null)
                {
                    return product.productName;
                }
                return _tooltipGetter(product);
            }
        }

        /// <summary>
        /// No enabled getter means the product is always selectable.
        /// </summary>
        public bool enabled => _enabledGetter?.Invoke(product) ?? true;

        public bool hasStored => storedAmount > 0;

        /// <summary>
        /// Capped for display: a getter returning 150 shows 99; without a getter the amount is 0
        /// and hasStored is false.
        /// </summary>
        public int storedAmount => Mathf.Min(99, _storedGetter?.Invoke(product) ?? 0);

        public ProductViewModel(ProductDefinition product, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null, Func<ProductDefinition, int> storedGetter = null)
        {
            this.product = product;
            _tooltipGetter = tooltipGetter;
            _enabledGetter = enabledGetter;
            _storedGetter = storedGetter;
        }
    }

    /// <summary>
    /// Set in Awake by each instance according to its type; the static methods use both.
    /// </summary>
    public static ProductSelectionTooltip advanced;

    public static ProductSelectionTooltip simple;

    public ProductSelectionTooltipType type;

    public TMP_InputField _advancedTooltipSearchField;

    /// <summary>
    /// Every product category in uiOrder; categories holds only those with matches for the current
    /// query.
    /// </summary>
    private List<CategoryViewModel> _allCategories = new List<CategoryViewModel>();

    public List<CategoryViewModel> categories = new List<CategoryViewModel>();

    public List<ProductViewModel> currentProducts = new List<ProductViewModel>();

    public CategoryViewModel selectedCategory;

    private Action<ProductDefinition> _onSelected;

    private RectTransform _anchor;

    private Func<ProductDefinition, string> _tooltipGetter;

    private Func<ProductDefinition, bool> _enabledGetter;

    private Func<ProductDefinition, int> _storedGetter;

    private string _query;

    /// <summary>
    /// Maps a product's AssetId to the word and phrase terms that queries are prefix-matched
    /// against.
    /// </summary>
    private Dictionary<int, string[]> _searchTermsCache;

    public static void OpenSimple(ProductDefinition[] products, Action<ProductDefinition> onSelected, RectTransform anchor, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null, Func<ProductDefinition, int> storedGetter = null)
    {
        // A null or empty array opens nothing and keeps the earlier callback and delegates.
        if (products != null && products.Length != 0)
        {
            simple.Setup(onSelected, tooltipGetter, enabledGetter, storedGetter);
            simple.OpenSimple(products);
            simple.Anchor(anchor);
        }
    }

    public static void OpenAdvanced(Action<ProductDefinition> onSelected, RectTransform anchor, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null, Func<ProductDefinition, int> storedGetter = null)
    {
        advanced.Setup(onSelected, tooltipGetter, enabledGetter, storedGetter);
        advanced.OpenAdvanced();
        advanced.Anchor(anchor);
    }

    public static void Close()
    {
        // Closes both pickers, whichever is open.
        simple.CloseInternal();
        advanced.CloseInternal();
    }

    public void SelectCategory(CategoryViewModel categoryToSelect)
    {
        selectedCategory = null;
        // Walks all categories, not only the visible ones, so flags on categories hidden by the
        // search are cleared too; null deselects every category and empties the product list.
        foreach (CategoryViewModel category in _allCategories)
        {
            bool selected = category == categoryToSelect;
            category.isSelected = selected;
            if (selected)
            {
                selectedCategory = category;
            }
        }
        UpdateCurrentProducts();
    }

    public void SelectProduct(ProductDefinition product)
    {
        // Callback first, then the panel closes.
        _onSelected(product);
        CloseInternal();
    }

    /// <summary>
    /// Must run before opening, since CreateProductViewModel captures these delegates into each
    /// view model.
    /// </summary>
    private void Setup(Action<ProductDefinition> onSelected, Func<ProductDefinition, string> tooltipGetter, Func<ProductDefinition, bool> enabledGetter, Func<ProductDefinition, int> storedGetter)
    {
        _onSelected = onSelected;
        _tooltipGetter = tooltipGetter;
        _enabledGetter = enabledGetter;
        _storedGetter = storedGetter;
    }

    private void OpenSimple(ProductDefinition[] products)
    {
        currentProducts.Clear();
        currentProducts.AddRange(products.Select(CreateProductViewModel));
        base.gameObject.SetActive(value: true);
    }

    private void OpenAdvanced()
    {
        // Each advanced open resets the search, so every product with at least one term is listed
        // again.
        _advancedTooltipSearchField.text = string.Empty;
        FilterAdvanced(string.Empty);
        base.gameObject.SetActive(value: true);
    }

    private void Anchor(RectTransform target)
    {
        _anchor = target;
        base.transform.position = target.position;
    }

    private void CloseInternal()
    {
        base.gameObject.SetActive(value: false);
    }

    private void UpdateCurrentProducts()
    {
        currentProducts.Clear();
        if (selectedCategory != null)
        {
            // Copies references, so currentProducts keeps its entries until it is refreshed after
            // the next filter pass.
            currentProducts.AddRange(selectedCategory.products);
        }
    }

    private ProductViewModel CreateProductViewModel(ProductDefinition product)
    {
        return new ProductViewModel(product, _tooltipGetter, _enabledGetter, _storedGetter);
    }

    public void OnSearchFieldEndEdit(string text)
    {
        FilterAdvanced(text);
    }

    private void FilterAdvanced(string query)
    {
        // Leading and trailing spaces are dropped, so "  iron " filters like "iron".
        _query = query.Trim();
        categories.Clear();
        foreach (CategoryViewModel allCategory in _allCategories)
        {
            FilterCategory(allCategory);
            if (allCategory.hasProducts)
            {
                categories.Add(allCategory);
            }
        }
        // If the search emptied the selected category, the first category that still has products
        // is selected, or nothing when no category matches; otherwise the selection is kept and
        // its list refreshed.
        if (selectedCategory != null && !selectedCategory.hasProducts)
        {
            if (categories.Count > 0)
            {
                SelectCategory(categories[0]);
            }
            else
            {
                SelectCategory(null);
            }
        }
        else
        {
            UpdateCurrentProducts();
        }
    }

    private void FilterCategory(CategoryViewModel category)
    {
        category.products.Clear();
        foreach (ProductDefinition item in GameData.instance.GetAssetsRO(category.category))
        {
            if (FilterProduct(item))
            {
                category.products.Add(CreateProductViewModel(item));
            }
        }
        // Products are ordered alphabetically, ignoring case, on every query.
        category.products.Sort((ProductViewModel x, ProductViewModel y) => string.Compare(x.product.productName, y.product.productName, StringComparison.OrdinalIgnoreCase));
    }

    private bool FilterProduct(ProductDefinition product)
    {
        // A product missing from the cache is kept whatever the query.
        if (!_searchTermsCache.TryGetValue(product.AssetId, out var searchTerms))
        {
            return true;
        }
        foreach (string searchTerm in searchTerms)
        {
            // Each term is matched as a case-insensitive prefix. An empty query matches any
            // product with at least one term, while a name with no words yields no terms and never
            // matches.
            if (searchTerm.StartsWith(_query, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        // Any type other than ADVANCED registers as the simple instance; a later instance of the
        // same type replaces the earlier one.
        if (type == ProductSelectionTooltipType.ADVANCED)
        {
            advanced = this;
        }
        else
        {
            simple = this;
        }
        foreach (ProductCategory asset in GameData.instance.GetAssetsRO(typeof(ProductCategory)))
        {
            _allCategories.Add(new CategoryViewModel
            {
                category = asset
            });
        }
        _allCategories.Sort((CategoryViewModel x, CategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder));
        InitializeSearchTermsCache();
        // Hidden until one of the static Open methods shows it.
        base.gameObject.SetActive(value: false);
    }

    private void InitializeSearchTermsCache()
    {
        // The cache is built once per instance.
        if (_searchTermsCache != null)
        {
            return;
        }
        _searchTermsCache = new Dictionary<int, string[]>();
        char[] separator = new char[1] { ' ' };
        List<string> list = ListPool.Get<string>();
        foreach (ProductDefinition asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
        {
            // Empty entries are removed, so repeated spaces create no empty terms.
            string[] words = asset.productName.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                string term = words[i];
                list.Add(term);
                // Besides each word, the tail from each word to the end is added: "Iron Ore Bar"
                // gives Iron, Iron Ore Bar, Ore, Ore Bar and Bar, so "ore b" and "iron ore" match
                // but "ore iron" does not.
                if (i < words.Length - 1)
                {
                    for (int j = i + 1; j < words.Length; j++)
                    {
                        term = term + " " + words[j];
                    }
                    list.Add(term);
                }
            }
            _searchTermsCache[asset.AssetId] = list.ToArray();
            // The pooled list is reused for each product and returned to the pool after the loop.
            list.Clear();
        }
        ListPool.Return(list);
    }

    private void Update()
    {
        // Goes through the static Close, so this closes both pickers, not only this one.
        if ((Input.GetMouseButtonDown(1) && !Utils.IsPointerOverUI()) || (!_anchor || !_anchor.gameObject.activeInHierarchy))
        {
            Close();
        }
        else
        {
            base.transform.position = _anchor.position;
        }
    }
}

/*
 * Drives a recipe book panel. On first use it wraps every ProductDefinition asset in a Product
 * that holds the buildings and recipes that make it and the recipes that consume it. It then
 * builds a two-level category tree: building categories at the top, and one child node per
 * building that lists that building's products. Selection flows through SelectProduct,
 * SelectRecipe and SelectCategory, which share the isSelected flags, currentRecipes,
 * currentRecipeIndex and the recipe view. History is kept in goBackStack, and Update reruns a
 * product-name search whenever the input field's text changes. The file also holds a small
 * behaviour that follows the pointer.
 */
using System;
using SVGImporter;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class RecipeBookUI : MonoBehaviour
    {
        /// <summary>
        /// One search hit: the matching product and its name with bold rich-text tags added, built
        /// in UpdateSearchResults.
        /// </summary>
        [Serializable]
        public class SearchResult
        {
            public Product product;
            public string resultString;
        }

        /// <summary>
        /// A node of the category tree. Top-level nodes come from buildingCategories and hold only
        /// subCategories. Each child stands for one building and holds only products. isSelected
        /// marks the expanded path set by SelectCategory.
        /// </summary>
        [Serializable]
        public class Category
        {
            public Category parent;
            public string _categoryName;
            public string categoryName => _categoryName;

            public List<Category> subCategories;
            public List<Product> products;

            public bool isSelected;
            public SVGAsset icon;

            public Category()
            {
                subCategories = new List<Category>();
                products = new List<Product>();
            }
        }

        /// <summary>
        /// A per-definition wrapper filled once in Initialize. Its category is assigned by
        /// CreateCategory, so a product made in several buildings points to whichever building node
        /// was created last.
        /// </summary>
        [Serializable]
        public class Product
        {
            public ProductDefinition definition;
            public List<Recipe> originRecipes;
            public List<Building> originBuildings;
            public List<Recipe> usedInRecipes;
            public bool isSelected;
            public Category category;

            public string productName => definition.productName;

            public SVGAsset icon => definition.svgIcon;

            public Product()
            {
                originRecipes = new List<Recipe>();
                usedInRecipes = new List<Recipe>();
                originBuildings = new List<Building>();
            }
        }

        private static RecipeBookUI _instance;
        /// <summary>
        /// Frame of the last lookup attempt made while no instance was known; it throttles the
        /// scene search below.
        /// </summary>
        private static int lastSearchCheckFrameCount = -1;

        public static RecipeBookUI instance
        {
            get
            {
                if (_instance == null)
                {
                    // Searches only when the last attempt was at least two frames back. After a
                    // miss at frame 10, frame 11 returns null without searching and frame 12
                    // searches again. FindObjectsOfTypeAll also finds components on inactive
                    // objects, so a hidden panel is still found.
                    if(lastSearchCheckFrameCount < Time.frameCount - 1)
                    {
                        _instance = FindObjectsOfTypeAll(typeof(RecipeBookUI)).Cast<RecipeBookUI>()
                            .FirstOrDefault();
                    }
                    if (_instance != null)
                    {
                        // Builds the data on first access, so selection calls made before the
                        // panel's own Start still find the mappings. The _initialized flag turns
                        // repeat calls into no-ops.
                        _instance.Initialize();
                    }
                    lastSearchCheckFrameCount = Time.frameCount;
                }

                return _instance;
            }
        }

        bool _initialized;
        public bool showTechTreeButton => GameParametersManager.instance.world.techTree;

        /// <summary>
        /// True when the building of the shown recipe is unlocked and at least one recipe in
        /// currentRecipes is unlocked, which need not be the one on display.
        /// </summary>
        public bool isCurrentRecipeAndBuildingUnlocked
        {
            get
            {
                if (Player.activeActor.techTree.IsBuildingUnlocked(currentRecipeBuilding))
                {
                    return currentRecipes.Any(recipe => Player.activeActor.techTree.IsRecipeUnlocked(recipe));
                }
                return false;
            }
        }

        /// <summary>
        /// One-based form of currentRecipeIndex; for example, index 0 gives 1.
        /// </summary>
        public int currentRecipeIndexPlusOne => currentRecipeIndex + 1;
        public bool hasSearchResults => searchResults.Count > 0;

        public bool hasCurrentRecipe => recipeUi.recipe != null;

        public bool moreThanOneRecipe => currentRecipes.Count > 1;

        public int recipeCount => currentRecipes.Count;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        [Header("Config")] public DataCategory[] buildingCategories;
        public string techTreePanelName;

        [Header("References")] public RecipeUIViewHelper recipeUi;
        public TMP_InputField searchField;

        [Header("Bindings")] 
        public List<Category> categories;
        public List<SearchResult> searchResults;

        public int currentRecipeIndex;

        /// <summary>
        /// One Product per ProductDefinition asset, filled in Initialize.
        /// SelectProduct(ProductDefinition) throws KeyNotFoundException for a definition that is
        /// not in it.
        /// </summary>
        Dictionary<ProductDefinition, Product> productMappings;

        Product currentProduct;

        public Building currentRecipeBuilding;
        public List<Recipe> currentRecipes;
        private List<Category> allCategories;


        /// <summary>
        /// History for GoBack. obj1 is a product, and obj2 tells whether it was shown in used-in
        /// (reverse) mode rather than by its origin recipes.
        /// </summary>
        private Stack<Tuple<RecipeBookUI.Product, bool>> goBackStack;

        public void GoBack()
        {
            // An empty history makes this a no-op.
            if(goBackStack.Count > 0)
            {
                var entry = goBackStack.Pop();
                if(entry.obj2)
                {
                    SelectProductReverse(entry.obj1);
                }
                else
                {
                    SelectProduct(entry.obj1);
                }
                // The re-selection above can push an entry of its own; this second Pop removes the
                // top entry so that stepping back does not grow the history.
                goBackStack.Pop();
            }
        }

        public void SelectPrevRecipe()
        {
            // Stops at the first recipe; there is no wrap-around.
            int newIndex = currentRecipeIndex - 1;
            if (newIndex >= 0)
            {
                SelectRecipe(newIndex);
            }
        }

        public void SelectNextRecipe()
        {
            // Stops at the last entry of currentRecipes.
            int newIndex = currentRecipeIndex + 1;
            if (newIndex < currentRecipes.Count)
            {
                SelectRecipe(newIndex);
            }
        }

        public void SelectRecipe(int index)
        {
            SelectRecipe(currentRecipes[index]);
        }

        public void SelectRecipe(Recipe recipe)
        {
            // IndexOf yields -1 when the recipe is not in the current list.
            currentRecipeIndex = this.currentRecipes.IndexOf(recipe);
            recipeUi.recipe = recipe;
            // The recipe's building is its first origin, or null when it has none.
            currentRecipeBuilding = RecipeDatabase.instance.GetOriginsOfRecipe(recipe).FirstOrDefault();
            // Prefers the product already flagged as selected. Otherwise it falls back to the
            // first product whose origin recipes include this one, so the category tree can still
            // be opened to it.
            Product selectedProduct = this.productMappings.Values.Where(p => p.isSelected).FirstOrDefault();
            if (selectedProduct == null)
            {
                selectedProduct = this.productMappings.Values.Where(p => p.originRecipes.Contains(recipe)).FirstOrDefault();
                if (selectedProduct == null)
                {
                    Debug.LogError("Selected recipe in RecipeBookUI with unknown products");
                    return;
                }
            }
            // Reselects only when needed, because SelectCategory clears the flag on every other
            // category.
            if (!selectedProduct.category.isSelected)
            {
                SelectCategory(selectedProduct.category);
            }
        }

        public void SelectDefaultResult()
        {
            if (searchResults.Count > 0)
            {
                SelectProduct(searchResults[0].product);
                // Clearing the field empties searchResults on the next Update, since the text then
                // differs from _lastSearched and is shorter than three characters.
                searchField.text = "";
            }
        }

        public void SelectProduct(ProductDefinition definition)
        {
            SelectProduct(productMappings[definition]);
        }

        public void SelectProduct(Product product)
        {
            // Activates the panel even when the product is already current.
            gameObject.SetActive(true);
            if(currentProduct == product)
            {
                return;
            }
            // Only one product carries isSelected at a time, and SelectRecipe relies on that to
            // find the category to open.
            DeselectAllProducts();
            product.isSelected = true;
            currentRecipes = product.originRecipes;
            // First() throws when the product has no origin recipe, so callers must pass a product
            // that some recipe makes.
            SelectRecipe(product.originRecipes.First());

            if (!product.category.isSelected)
            {
                SelectCategory(product.category);
            }
            // The product being left goes onto the history with the normal-view flag before it is
            // replaced as currentProduct.
            if(currentProduct != null)
            {
                goBackStack.Push(new Tuple<Product, bool>(currentProduct, false));
            }
            currentProduct = product;
        }

        /// <summary>
        /// Shows the recipes that consume the product instead of those that make it, and throws if
        /// there are none. Unlike SelectProduct, it does not skip an already current product and
        /// does not update currentProduct. It pushes the product itself, marked as reverse, onto
        /// the history.
        /// </summary>
        public void SelectProductReverse(Product product)
        {
            DeselectAllProducts();
            product.isSelected = true;
            currentRecipes = product.usedInRecipes;
            SelectRecipe(product.usedInRecipes.First());

            if (!product.category.isSelected)
            {
                SelectCategory(product.category);
            }

            goBackStack.Push(new Tuple<Product, bool>(product, true));
        }

        /// <summary>
        /// Flips one node only, without touching its parents or siblings.
        /// </summary>
        public void ToggleCategory(Category category)
        {
            category.isSelected = !category.isSelected;
        }

        /// <summary>
        /// Leaves exactly the given category and its ancestor chain selected; for example,
        /// selecting a building node also selects its building-category node.
        /// </summary>
        public void SelectCategory(Category category)
        {
            DeselectAllCategories();
            category.isSelected = true;
            Category c = category.parent;
            while (c != null)
            {
                c.isSelected = true;
                c = c.parent;
            }
        }

        public void DeselectAllCategories()
        {
            foreach(var cat in allCategories)
            {
                cat.isSelected = false;
            }
        }

        public void DeselectAllProducts()
        {
            foreach (var prod in productMappings.Values)
            {
                prod.isSelected = false;
            }
        }

        public void StartBuildMode()
        {
            // Reset first so a recipe from an earlier call is not carried over when the current
            // one is missing or locked.
            BuildBuildingMode.instance.context.recipeToSelectAtStart = null;
            // Uses Unity's object truth test, so a destroyed recipe view counts as absent.
            if ((bool) recipeUi)
            {
                Recipe currentRecipe = recipeUi.recipe;
                if (currentRecipe != null && Player.activeActor.techTree.IsRecipeUnlocked(currentRecipe))
                    BuildBuildingMode.instance.context.recipeToSelectAtStart = currentRecipe;
            }

            // currentRecipeBuilding comes from the last SelectRecipe call and is null when that
            // recipe has no origin building.
            BuildBuildingMode.instance.PrepareAndStart(this.currentRecipeBuilding);
        }

        private void Initialize()
        {
            if (!_initialized)
            {
                _initialized = true;
                categories = new List<Category>();
                allCategories = new List<Category>();
                productMappings = new Dictionary<ProductDefinition, Product>();
                goBackStack = new Stack<Tuple<Product, bool>>();
                searchResults = new List<SearchResult>();
                // Each ProductDefinition asset becomes one Product, with its origin buildings,
                // producing recipes and consuming recipes copied from RecipeDatabase.
                var products = GameData.instance.GetAssetsRO(typeof(ProductDefinition));
                foreach (var item in products)
                {
                    ProductDefinition productDefinition = item as ProductDefinition;
                    var product = new Product();
                    product.definition = productDefinition;
                    product.originBuildings.AddRange(RecipeDatabase.instance.GetOriginsOfProduct(productDefinition));
                    product.originRecipes.AddRange(RecipeDatabase.instance.GetRecipes(productDefinition));
                    product.usedInRecipes.AddRange(RecipeDatabase.instance.GetRecipesWhereProductIsUsed(productDefinition));
                    productMappings.Add(productDefinition, product);
                }
                
                // Products must exist first, because CreateCategory looks up every definition in
                // productMappings.
                foreach (var recipeBookCategory in buildingCategories)
                {
                    // A failure in one building category is logged and that category is skipped,
                    // while the others stay usable. Subcategories already created for it remain in
                    // allCategories.
                    try
                    {
                        var category = new Category();
                        category._categoryName = recipeBookCategory.categoryName;
                        category.icon = recipeBookCategory.svgIcon;
                        foreach (var building in GameData.instance.GetAssets<Building>().ToArray().Where(b => b.category != null && b.category.IsInCategory(recipeBookCategory)))
                        {
                            var subcategory = CreateCategory(building, category);
                            category.subCategories.Add(subcategory);
                        }
                        // Ordinal order compares character codes, so "Zinc" sorts before "apple".
                        category.subCategories.Sort((lhs, rhs) => String.Compare(lhs.categoryName, rhs.categoryName, StringComparison.Ordinal));
                        categories.Add(category);
                        allCategories.Add(category);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error initializing building category " + recipeBookCategory + " (most likely some game data is invalid or corrupt)");
                        Debug.LogException(ex);
                    }
                }
                

                // Picks the recipe user of the unlocked building with the lowest uiOrder and shows
                // its first available recipe as the initial view.
                var defaultRecipeUser = GameData.instance.GetAssets<Building>()
                    .OrderBy(b => b.uiOrder)
                    .Where(b => b.recipeUser && Player.activeActor.techTree.IsBuildingUnlocked(b))
                    .Select(b => b.recipeUser)
                    .FirstOrDefault();

                if (defaultRecipeUser)
                {
                    SelectRecipe(Utils.First<Recipe>(defaultRecipeUser.availableRecipes));
                }
            }
        }

        public void Start()
        {
            Initialize();
        }

        public void OpenTechTree()
        {
            FullscreenPanelManager.instance.OpenPanel(techTreePanelName);
            // Filters the tech tree by the unlock that grants the shown recipe, or by the recipe
            // title when no unlock exists.
            TechTreeRecipeUnlock recipeUnlock =
                TechTreeManager.instance.GetUnlocksForRecipe(recipeUi.recipe)
                    .FirstOrDefault();
            // The filter is skipped when no view model is in the scene.
            var techtreeviewmodel = GameObject.FindObjectOfType<TechTreeMainUIViewModel>();
            techtreeviewmodel?.Filter(recipeUnlock ? recipeUnlock.unlockName : recipeUi.recipe.Title);
        }

        /// <summary>
        /// Creates one building node under parent, holding every product whose origin buildings
        /// include this building, sorted by name with ordinal comparison. It points each such
        /// product's category at the new node and registers the node in allCategories, so
        /// DeselectAllCategories reaches it.
        /// </summary>
        private Category CreateCategory(Building building, Category parent = null)
        {
            var category = new Category();
            category._categoryName = building.buildingName;
            category.icon = building.svgIcon;
            category.parent = parent;
            category.products.AddRange(GameData.instance.GetAssets<ProductDefinition>().Where(p => productMappings[p].originBuildings.Contains(building)).Select(p => productMappings[p]));
            category.products.Sort((lhs, rhs) => String.Compare(lhs.productName, rhs.productName, StringComparison.Ordinal));
            foreach (var product in category.products)
            {
                product.category = category;
            }
            allCategories.Add(category);

            return category;
        }

        public void Update()
        {
            // Compares ordinally against the last searched text. That text starts null, so the
            // first frame always runs a search.
            if (searchField.text.Equals(_lastSearched, StringComparison.Ordinal) == false)
            {
                UpdateSearchResults();
            }
        }

        string _lastSearched;

        private void UpdateSearchResults()
        {
            string text = searchField.text;
            _lastSearched = text;
            // Queries under three characters give no results.
            if (text.Length < 3)
            {
                searchResults = new List<SearchResult>();
            }
            else
            {
                // The bold span covers the first text.Length characters of the name, not the
                // matched part; for example, the query "ore" on "Iron Ore" bolds "Iro".
                searchResults = productMappings.Where(kvp =>
                {
                    string name = kvp.Key.productName;
                    // Keeps the Insert index used below within the name's length.
                    if (name.Length < text.Length) return false;
                    // Case-insensitive substring match anywhere in the name.
                    return name.ToLower().Contains(text.ToLower());
                }).Select(kvp => new SearchResult()
                {
                    product = kvp.Value,
                    resultString = "<b>" + kvp.Value.definition.productName.Insert(text.Length, "</b>")
                }).ToList();
            }
        }

        private void OnDisable()
        {
            // Clears the query and its results so the panel reopens with an empty search.
            searchField.text = string.Empty;
            UpdateSearchResults();
        }
    }

    /// <summary>
    /// Moves its own transform to the pointer position every frame, so the attached element follows
    /// the mouse.
    /// </summary>
    public class RectTransformMouseTrack : ManagerBehaviour<RectTransformMouseTrack>
    {
        // Update is called once per frame
        private void Update()
        {
            this.transform.position = InputManager.pointerPosition;
        }
    }
}

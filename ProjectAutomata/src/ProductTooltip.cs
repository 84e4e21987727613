/*
 * Holds the data a product tooltip view reads. Open stores the caller's anchor, offset, product
 * and optional recipe and shop. UpdateTooltip then fills in the product name, producing building,
 * ingredient list, amount needed by the given recipe, shop supply, the recipes using the product
 * and the settlements selling it, and only after that is the object activated. Each frame, Update
 * polls an input button to switch the used-in list, and LateUpdate places the tooltip above or
 * below its anchor. Prices and global market figures are properties recomputed on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using SVGImporter;
using UnityEngine;

#pragma warning disable 0649

namespace ProjectAutomata
{
    public class ProductTooltip : MonoBehaviour
    {
        public RectTransform context { get; private set; }
        public Vector2 positionOffset { get; private set; }

        public ProductDefinition product { get; private set; }

        public Recipe recipe { get; private set; }
        public bool hasRecipe => recipe;

        public Shop shop { get; private set; }
        public bool hasShop => shop;

        public string productName { get; private set; }
        public string producedAt { get; private set; }
        /// <summary>
        /// Recomputed on each read from the global market's final price for the active player.
        /// </summary>
        public string price => Currency.ToString(ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, Player.activeActor));

        public ProductList ingredients { get; private set; }
        public bool hasIngredients => ingredients.Count() > 0;

        public int neededAmount { get; private set; }
        /// <summary>
        /// fullyDemanded holds when supply rounds to 0, fullySupplied when it rounds to 1, and
        /// partiallySupplied for anything between; Approximately absorbs float rounding.
        /// </summary>
        public bool fullyDemanded => Mathf.Approximately(_supply, 0f);
        public bool fullySupplied => Mathf.Approximately(_supply, 1f);
        public bool partiallySupplied => !fullyDemanded && !fullySupplied;

        public bool fitsAboveContext { get; private set; }

        public bool usedInVisible { get; private set; }
        /// <summary>
        /// When the product is used in any recipe, exactly one of these two flags is true, chosen
        /// by whether the used-in button is held.
        /// </summary>
        public bool usedInVisibleAndHasUses => usedInVisible && isUsedInRecipes;
        public bool usedInHiddenAndHasUses => !usedInVisible && isUsedInRecipes;
        public bool isUsedInRecipes => usedInRecipes.Count > 0;

        private const char INGREDIENTS_SEPARATOR_CHARACTER = ',';
        private readonly StringBuilder _ingredientsStringBuilder = new StringBuilder();
        public string ingredientsString { get; private set; }

        private float _supply;
        private bool _includeGlobalMarketInfo;
        /// <summary>
        /// Market info is reported only when the caller asked for it and at least one settlement
        /// sells the product.
        /// </summary>
        public bool includeGlobalMarketInfo => _includeGlobalMarketInfo && sellingSettlements.Count > 0;
        public int globalDemand => ManagerBehaviour<GlobalMarket>.instance.GetProductDemand(product, Player.activeActor);
        public int globalStored => ManagerBehaviour<GlobalMarket>.instance.GetStoredAmount(product);
        public int globalSold => ManagerBehaviour<GlobalMarket>.instance.GetSoldAmount(product, GamePeriod.week);

        public List<string> usedInRecipes { get; } = new List<string>();

        [SerializeField, GameDataObjectProperty(typeof(InputButton))]
        private InputButton _usedInButton;

        public List<SoldProductInfo> sellingSettlements { get; } = new List<SoldProductInfo>();

        /// <summary>
        /// The object is activated only after UpdateTooltip has filled the data, so the first
        /// visible frame already shows the new product. If UpdateTooltip stops early on missing
        /// data, the tooltip still opens with whatever was set before that point.
        /// </summary>
        public void Open(RectTransform context, Vector2 positionOffset, ProductDefinition product, bool includeGlobalMarketInfo, Recipe recipe = null, Shop shop = null)
        {
            this.context = context;
            this.positionOffset = positionOffset;
            this.product = product;
            this.recipe = recipe;
            this.shop = shop;
            _includeGlobalMarketInfo = includeGlobalMarketInfo;

            UpdateTooltip();

            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void UpdateTooltip()
        {
            // Each missing-data check logs an error and returns, leaving later fields as they were
            // from the previous open.
            if (!product)
            {
                Debug.LogError($"Null product when updating {typeof(ProductTooltip)}.");
                return;
            }

            productName = product.productName;

            // The tooltip metadata cannot be found without the origin building and recipe registered in RecipeDatabase.

            var origin = RecipeDatabase.instance.GetOriginsOfProduct(product).FirstOrDefault();
            if (!origin)
            {
                Debug.LogError($"Cannot find origin of {product}.");
                return;
            }

            producedAt = origin.buildingName;

            // Only the first recipe that produces the product supplies the ingredient list; any
            // other recipes are ignored.
            var productRecipe = RecipeDatabase.instance.GetRecipes(product).FirstOrDefault();
            if (!productRecipe)
            {
                Debug.LogError($"Cannot find recipe for {product}.");
                return;
            }

            ingredients = productRecipe.ingredients;
            ingredientsString = BuildIngredientsString();

            // When opened from a recipe, the product's own line in that recipe gives how many
            // units it needs; the first matching line wins.
            if (recipe)
            {
                foreach (var ingredient in recipe.ingredients)
                {
                    if (ingredient.definition != product)
                        continue;

                    neededAmount = ingredient.amount;
                    break;
                }
            }

            if (shop)
            {
                // Supply is measured over the settlement's consumeProductsInterval, passed as the
                // third GamePeriod component.
                var interval = new GamePeriod(0, 0, shop.settlement.config.growth.consumeProductsInterval);
                _supply = shop.GetSupplyOverPeriod(product, Player.activeActor, interval);
            }

            // Used in recipes

            usedInRecipes.Clear();

            // Collects the titles of every recipe that consumes this product; the list is cleared
            // first so titles from a previous product do not remain.
            foreach (var recipeUsingProduct in RecipeDatabase.instance.GetRecipesWhereProductIsUsed(product))
                usedInRecipes.Add(recipeUsingProduct.Title);

            // Sort alphabetically
            usedInRecipes.Sort((string x, string y) => { return string.Compare(x, y, StringComparison.OrdinalIgnoreCase); });

            // Settlements selling the product

            sellingSettlements.Clear();

            // Each settlement contributes at most one entry: the inner loop stops at its first
            // shop selling the product, so a settlement with two such shops is listed once, at
            // that shop's price.
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                foreach (var shop in settlement.buildings.shops)
                {
                    if (!shop.sold.Contains(product))
                        continue;
                    
                    sellingSettlements.Add(new SoldProductInfo(shop, product));
                    break;
                }
            }

            // Sorted by descending price: shops priced 12, 30 and 18 come out as 30, 18, 12.
            sellingSettlements.Sort((x, y) => y.price.CompareTo(x.price));
        }

        /// <summary>
        /// Joins ingredient names with a comma and a space and adds no trailing separator: A, B, C
        /// gives "A, B, C", and no ingredients gives an empty string. The builder is a reused
        /// field, so it is cleared first.
        /// </summary>
        private string BuildIngredientsString()
        {
            _ingredientsStringBuilder.Clear();

            var count = 0;
            foreach (var ingredient in ingredients)
            {
                if (count > 0)
                {
                    _ingredientsStringBuilder.Append(INGREDIENTS_SEPARATOR_CHARACTER);
                    _ingredientsStringBuilder.Append(' ');
                }

                _ingredientsStringBuilder.Append(ingredient.definition.productName);
                count++;
            }

            return _ingredientsStringBuilder.ToString();
        }

        private void UpdatePosition()
        {
            var rectTransform = (RectTransform)transform;

            // y is where the tooltip's top edge would land if placed above the anchor, compared
            // with Screen.height as screen pixels. With the anchor at 900, offset 20 and height
            // 150, y is 1070, which fits on a 1080-pixel screen.
            var y = context.position.y + positionOffset.y + rectTransform.rect.height;
            fitsAboveContext = y < Screen.height;

            var finalOffset = positionOffset;

            // Above the anchor, the pivot sits at the bottom center so the tooltip grows upward
            // from the offset point. Below it, the pivot moves to the top center and the vertical
            // offset is mirrored so it grows downward.
            if (fitsAboveContext)
            {
                rectTransform.pivot = new Vector2(0.5f, 0f);
            }
            else
            {
                rectTransform.pivot = new Vector2(0.5f, 1f);
                finalOffset.y *= -1f;
            }

            transform.position = (Vector2)context.position + finalOffset;
        }

        void Update()
        {
            usedInVisible = InputManager.GetButton(_usedInButton);
        }

        /// <summary>
        /// Positioning runs in LateUpdate, after Update calls that may have moved the anchor this
        /// frame; with no anchor set, nothing is placed.
        /// </summary>
        void LateUpdate()
        {
            if (!context)
                return;

            UpdatePosition();
        }

        /// <summary>
        /// Stores only the shop and product. Price, settlement and names are read from the shop
        /// each time, so they follow price changes made after the list was built.
        /// </summary>
        public struct SoldProductInfo
        {
            public float price => shop.GetPrice(product, Player.activeActor);
            public string priceString => Currency.ToString(price);
            public Shop shop;
            public SettlementBase settlement => shop.settlement;
            public string settlementName => settlement.settlementName;
            public ProductDefinition product;

            public SoldProductInfo(Shop shop, ProductDefinition product)
            {
                this.shop = shop;
                this.product = product;
            }
        }
    }
}

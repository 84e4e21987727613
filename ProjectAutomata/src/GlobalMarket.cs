/*
 * Keeps one pricing entry per product and moves market prices over game time. When the world is
 * ready, every recipe is walked to derive each product's base value and price from its price
 * formula, pricing ingredient recipes first; saved modifiers and trends are then laid over these
 * fresh values. Each day end counts toward the update interval. When the interval is reached, a
 * coroutine recomputes every product's modifier from demand, recent sales and stock summed across
 * all settlements, then raises pricesUpdated. Final prices combine the base price, the market
 * modifier and an optional actor modifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class GlobalMarket :
        ManagerBehaviour<GlobalMarket>, IWorldReadyListener
    {
        // Serialized
        [UnityEngine.SerializeField]
        [UnityEngine.Range(0, 1.0f)]
        private float _randomModifierChance = 0.50f;

        /// <summary>
        /// Number of day ends between price updates. It also sets the length of salesImpactPeriod.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Range(1, 30)]
        private int _updateIntervalInDays = 30;

        /// <summary>
        /// Optional formula. When it is unset, every recipe gets a zero upkeep component in its
        /// price arguments.
        /// </summary>
        [GameDataObjectProperty(typeof(Formula))]
        public Formula upkeepComponentFormula;

        /// <summary>
        /// Turns summed demand, sales and stock into a modifier measured in hundredths, before the
        /// random step and the final 0.01 scaling.
        /// </summary>
        [GameDataObjectProperty(typeof(Formula))]
        public Formula priceModifierFormula;

        /// <summary>
        /// Designer-chosen products whose formula modifier is skipped. They are merged with
        /// end-game products into _ignoredProductsInternal during InitializePrices.
        /// </summary>
        [UnityEngine.SerializeField]
        [GameDataObjectProperty(typeof(ProductDefinition))]
        private ProductDefinition[] _ignoredProducts;

        // Serialized
        // Context of the last price update
        [SavegameSerialized]
        private int _daysSinceLastUpdate;

        /// <summary>
        /// Sales window used when ComputePriceModifier counts sold units; its length follows
        /// _updateIntervalInDays.
        /// </summary>
        public GamePeriod salesImpactPeriod => new GamePeriod(0, 0, _updateIntervalInDays);

        /// <summary>
        /// Raised once per update, after the last product's modifier and trend have been written.
        /// </summary>
        public event Action pricesUpdated;

        /// <summary>
        /// Filled once per world by ComputeProductPrice. The stored objects are then changed in
        /// place by price updates and by savegame loading.
        /// </summary>
        private readonly Dictionary<ProductDefinition, ProductPricingInfo> _pricingInfoByProduct =
            new Dictionary<ProductDefinition, ProductPricingInfo>();

        /// <summary>
        /// Products whose formula modifier is forced to zero. Because the random step still applies
        /// when they look stable, they can drift by one hundredth and back.
        /// </summary>
        private readonly ICollection<ProductDefinition> _ignoredProductsInternal = new HashSet<ProductDefinition>();

        /// <summary>
        /// Price formula of each product, copied from its definition before any recipe is priced.
        /// </summary>
        private readonly IDictionary<ProductDefinition, Formula> _formulasByProduct =
            new Dictionary<ProductDefinition, Formula>();

        /// <summary>
        /// Recipes on the current recursion chain. Meeting one again means its ingredients lead
        /// back to itself.
        /// </summary>
        private readonly HashSet<Recipe> _recipesInProgress = new HashSet<Recipe>();

        // Serialized
        [SavegameSerialized]
        private IList<SerializedPricingInfo> _serializedPricingInfo =
            new List<SerializedPricingInfo>();

        /// <summary>
        /// Returns the stored entry by reference, so callers can mutate it. A missing product logs
        /// an error and gets a fresh entry that is not stored, so callers never receive null.
        /// </summary>
        public ProductPricingInfo GetPricingInfo(ProductDefinition product)
        {
            if (!_pricingInfoByProduct.TryGetValue(product, out var pricingInfo))
            {
                Debug.LogError($"Cannot find pricing info for product '{product.productName}'.");
                // Prevent NPEs
                return new ProductPricingInfo();
            }

            return pricingInfo;
        }

        /// <summary>
        /// Example: price 10, modifier -0.05 and no actor give 10 × 0.95 × 1 = 9.5. An actor's own
        /// product modifier multiplies on top.
        /// </summary>
        public float GetFinalPrice(ProductDefinition product, IActor actor = null)
        {
            ProductPricingInfo pricingInfo = GetPricingInfo(product);

            float actorModifier = actor?.modifiers.GetProductPriceModifier(product) ?? 1.0f;
            return pricingInfo.price * (1 + pricingInfo.modifier) * actorModifier;
        }

        /// <summary>
        /// Total demand over all settlements for the given actor. It is zero when there are no
        /// settlements.
        /// </summary>
        public int GetProductDemand(ProductDefinition product, IActor actor)
        {
            int demand = 0;
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                demand += settlement.productStatistics.GetDemand(product, actor);
            }

            return demand;
        }

        public int GetStoredAmount(ProductDefinition product)
        {
            int stored = 0;
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                stored += settlement.productStatistics.GetStoredCount(product);
            }

            return stored;
        }

        /// <summary>
        /// Adds sales recorded by State on top of the settlement totals. This is the same sum
        /// ComputePriceModifier builds.
        /// </summary>
        public int GetSoldAmount(ProductDefinition product, GamePeriod period)
        {
            int sold = 0;
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                sold += settlement.productStatistics.GetSoldCount(product, period);
            }

            sold += State.instance.GetSoldCount(product, period);
            return sold;
        }

        /// Used to calculate prices from scratch and initialize the pricing info map.
        /// Called when a new world is ready.
        private void InitializePrices()
        {
            // Formulas and the ignored set are filled before any recipe is priced, because the
            // recursion can reach any product and ComputeProductPrice reads the formula map. The
            // first recipe to reach a product sets its price; later recipes find it cached.
            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                _formulasByProduct[product] = product.price;

                // End-game products must be treated distinctly
                if (product.endGameProduct)
                {
                    _ignoredProductsInternal.Add(product);
                }
            }

            foreach (var product in _ignoredProducts)
            {
                _ignoredProductsInternal.Add(product);
            }

            // A product made by several recipes keeps the price from whichever recipe reaches it
            // first. That can happen directly in this loop or through an ingredient lookup in
            // ComputeIngredientsValue.
            foreach (Recipe recipe in GameData.instance.GetAssetsRO(typeof(Recipe)))
            {
                try
                {
                    // A cycle of ingredients is logged and left unpriced instead of recursing
                    // without end.
                    InizializeRecipePricingInfo(recipe);
                }
                catch (StackOverflowException)
                {
                    Debug.LogError($"Detected infinite ingredients cycle in recipe '{recipe.name}'!");
                }
            }
        }

        /// <summary>
        /// Prices a recipe's outputs after its ingredients. The recipe stays in _recipesInProgress
        /// while its ingredients are priced. A recursion that comes back to it logs and returns
        /// without pricing anything, and the caller's second lookup then skips that ingredient.
        /// </summary>
        private void InizializeRecipePricingInfo(Recipe recipe)
        {
            if (!_recipesInProgress.Add(recipe))
            {
                Debug.LogError($"Detected infinite ingredients cycle in recipe '{recipe.name}'!");
                return;
            }

            float upkeepComponent = GetUpkeepPriceComponent(recipe);

            // Compute the ingredients value.
            float ingredientsValue = ComputeIngredientsValue(recipe);

            // The total output is passed alongside each product's own amount. A recipe yielding 2
            // A and 1 B gives A the pair (2, 3) and B the pair (1, 3).
            int recipeOutput = 0;
            foreach (var product in recipe.result.entries)
            {
                recipeOutput += product.amount;
            }

            foreach (Product product in recipe.result.entries)
            {
                ComputeProductPrice(product.definition, upkeepComponent, ingredientsValue,
                                    product.amount, recipeOutput, recipe.gameDaysForPriceCalculation);
            }

            // Removed only on the normal path. The early return above leaves the entry for the
            // outer call that added it.
            _recipesInProgress.Remove(recipe);
        }

        /// <summary>
        /// Uses the first building that can run the recipe. Its upkeep is taken PURE, without
        /// module delegates or modifiers. The module part comes from the first required module, or
        /// is 0 when there is none.
        /// </summary>
        private float GetUpkeepPriceComponent(Recipe recipe)
        {
            if (!upkeepComponentFormula)
            {
                return 0.0f;
            }

            var origins = RecipeDatabase.instance.GetOriginsOfRecipe(recipe);

            // A recipe with no origin building logs and contributes zero, so initialization
            // continues with the other recipes.
            if (!origins.notNull || origins.count <= 0)
            {
                Debug.LogError($"Cannot find origin of recipe '{recipe.Title}'!");
                return 0.0f;
            }

            var upkeep = origins[0].GetComponent<Upkeep>();
            if (!upkeep)
            {
                return 0.0f;
            }

            float buildingUpkeep = upkeep.GetMonthlyUpkeep(Upkeep.GetMonthlyUpkeepOptions.PURE);

            ProductPriceUpkeepComponentFormulaArguments formulaArgs =
                new ProductPriceUpkeepComponentFormulaArguments(
                    buildingUpkeep,
                    recipe.requiredModules.FirstOrDefault()?.GetComponent<Module>()?.ModuleUpkeep() ?? 0);

            return (float) upkeepComponentFormula.Evaluate(formulaArgs);
        }

        /// <summary>
        /// Sums value times amount over the ingredients; for example, an ingredient of value 10
        /// needed twice adds 20. Using value rather than price keeps an ingredient's category
        /// multiplier out of the product's value. Unpriced ingredients are priced on demand through
        /// their first recipe, and any that still have no entry are logged and left out.
        /// </summary>
        private float ComputeIngredientsValue(Recipe recipe)
        {
            float ingredientsValue = 0.0f;
            foreach (Product ingredientProduct in recipe.ingredients.entries)
            {
                if (!ingredientProduct.definition)
                {
                    Debug.LogErrorFormat("Null ingredient in recipe '{0}'.", recipe.name);
                    continue;
                }

                // Get the ingredient price information.
                if (!_pricingInfoByProduct.TryGetValue(ingredientProduct.definition,
                                                       out var ingredientPricingInfo))
                {
                    // We don't have this product price information:
                    // try to compute it from its first recipe.
                    Recipe productRecipe = GetProductRecipe(ingredientProduct.definition);
                    if (!productRecipe)
                    {
                        Debug.LogErrorFormat("No recipe for product {0}.",
                                             ingredientProduct.definition.productName);
                        continue;
                    }

                    // Initialize the ingredient price before its root product.
                    InizializeRecipePricingInfo(productRecipe);

                    // The ingredient has been initialized a few lines earlier.
                    if (!_pricingInfoByProduct.TryGetValue(ingredientProduct.definition,
                                                           out ingredientPricingInfo))
                    {
                        Debug.LogErrorFormat("Could not compute price for product {0}.",
                                             ingredientProduct.definition.productName);
                        continue;
                    }
                }

                // Sum the ingredient contribution to the value.
                ingredientsValue += ingredientPricingInfo.value * ingredientProduct.amount;
            }

            return ingredientsValue;
        }

        /// <summary>
        /// Returns null when the database reports no recipes. Otherwise it returns the first
        /// recipe, or null for an empty set.
        /// </summary>
        private Recipe GetProductRecipe(ProductDefinition product)
        {
            var recipes = RecipeDatabase.instance.GetRecipes(product);
            if (!recipes.notNull)
            {
                return null;
            }

            return recipes.FirstOrDefault();
        }

        /// <summary>
        /// An already priced product returns its cached entry and ignores the arguments. Otherwise
        /// value is the raw formula result and price applies the category multiplier: value 10 with
        /// multiplier 1.5 gives price 15. A product without a formula logs and returns an unstored
        /// empty entry, so it stays unpriced.
        /// </summary>
        private ProductPricingInfo ComputeProductPrice(ProductDefinition product, float upkeepComponent,
                                                       float ingredientsValue, int productOutput,
                                                       int recipeOutput, float recipeDays)
        {
            if (_pricingInfoByProduct.TryGetValue(product, out var pricingInfo))
            {
                // Already computed, return it.
                return pricingInfo;
            }

            // Retrieve the evaluation formula for the product.
            if (!_formulasByProduct
                .TryGetValue(product, out Formula productFormula) || productFormula == null)
            {
                Debug.LogErrorFormat("No price formula for product '{0}'.", product.productName);
                return new ProductPricingInfo();
            }

            ProductPriceFormulaArguments formulaArgs =
                new ProductPriceFormulaArguments(upkeepComponent, ingredientsValue, productOutput,
                                                 recipeOutput, recipeDays);

            float price = (float) productFormula.Evaluate(formulaArgs);
            pricingInfo = new ProductPricingInfo
            {
                value = price,
                price = price * (product.productCategory ? product.productCategory.priceMultiplier : 1)
            };

            _pricingInfoByProduct[product] = pricingInfo;
            return pricingInfo;
        }

        /// <summary>
        /// Prices are always rebuilt from formulas, and only modifier and trend come from the save.
        /// After loading, value and price therefore follow the current formulas. Saved entries
        /// whose product cannot be resolved, or has no computed price, are skipped.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Initialize prices from scratch no matter what
            InitializePrices();
            
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            if (isLoadedFromSavegame)
            {
                // Set prices from savegame
                foreach (SerializedPricingInfo pricingInformation in _serializedPricingInfo)
                {
                    var product = (ProductDefinition) pricingInformation.product.GetPrefab();
                    if (!product) continue;

                    if (!_pricingInfoByProduct.TryGetValue(product, out var productPricingInfo))
                    {
                        Debug.LogErrorFormat("Serialized pricing info for product {0} missing on savegame load.",
                                             product.productName);
                        continue;
                    }

                    productPricingInfo.modifier = pricingInformation.modifier;
                    productPricingInfo.trend = pricingInformation.trend;
                }
            }
        }

        /// <summary>
        /// _daysSinceLastUpdate is saved, so a loaded game resumes its countdown. With an interval
        /// of 30, the update runs on the 30th day end and counting then restarts from zero.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            if (++_daysSinceLastUpdate < _updateIntervalInDays)
            {
                return;
            }

            UpdatePrices(Player.activeActor);
            _daysSinceLastUpdate = 0;
        }

        private void UpdatePrices(IActor actor)
        {
            // Runs as a coroutine. The caller resets the day counter right away, before the update
            // has finished.
            StartCoroutine(UpdatePricesAsync(actor));
        }

        /// <summary>
        /// Yields one frame before every fifth product, spreading the work over several frames.
        /// Trend compares the new modifier with the old one: approximately equal means STABLE,
        /// otherwise GOING_UP or GOING_DOWN.
        /// </summary>
        private IEnumerator UpdatePricesAsync(IActor actor)
        {
            int yieldCount = 0;

            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                if (++yieldCount == 5)
                {
                    yieldCount = 0;
                    yield return null;
                }

                ProductPricingInfo info = GetPricingInfo(product);
                float newModifier = ComputePriceModifier(product, actor);

                if (Mathf.Approximately(info.modifier, newModifier))
                {
                    info.trend = PriceTrend.STABLE;
                    continue;
                }

                info.trend = newModifier > info.modifier ? PriceTrend.GOING_UP : PriceTrend.GOING_DOWN;
                info.modifier = newModifier;
            }

            pricesUpdated?.Invoke();
        }

        /// <summary>
        /// Works in hundredths until the last step.
        /// </summary>
        private float ComputePriceModifier(ProductDefinition product, IActor actor)
        {
            float priceModifier = 0.0f;

            // Ignore products singled out by designers and end-game products
            if (!_ignoredProductsInternal.Contains(product))
            {
                int demand = 0;
                int sold = 0;
                int stored = 0;

                // What happens in a settlement has effect on the whole market
                foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
                {
                    SettlementProductStatistics stats = settlement.productStatistics;

                    demand += stats.GetDemand(product, actor);
                    sold += stats.GetSoldCount(product, salesImpactPeriod);
                    stored += stats.GetStoredCount(product);
                }

                sold += State.instance.GetSoldCount(product, salesImpactPeriod);

                GlobalMarketPriceModifierFormulaArguments formulaArgs =
                    new GlobalMarketPriceModifierFormulaArguments
                    {
                        demand = demand,
                        sold = sold,
                        stored = stored,
                    };

                priceModifier = (float) priceModifierFormula.Evaluate(formulaArgs);
            }

            // Negative results are doubled and positive ones kept. For example, -3 becomes -6 and
            // 4 stays 4, so drops weigh twice as much as rises.
            priceModifier = (priceModifier > 0 ? 1 : 2) * priceModifier;

            // The stored modifier is a fraction, so multiplying it by 100 brings it into the same
            // units as the formula result. A random step is only possible when the formula result
            // has not moved from the stored value.
            bool isFormulaStable = Mathf.Approximately(GetPricingInfo(product).modifier * 100, priceModifier);

            // Add a small amount of randomness with the same probability for increments and decrements
            Random rnd = ManagerBehaviour<World>.instance.deterministicRandom;
            float diceDegrees = 0.0f;

            // The generator is drawn from only when the product is stable. With
            // _randomModifierChance 0.5, a stable product moves one hundredth on about half of
            // updates, up or down with equal chance.
            if (isFormulaStable && rnd.NextDouble() < _randomModifierChance)
            {
                diceDegrees = rnd.NextDouble() < 0.5 ? 1.0f : -1.0f;
            }

            // Example: a formula result of -3 doubles to -6, a +1 step makes -5, and the method
            // returns -0.05.
            priceModifier = 0.01f * (priceModifier + diceDegrees);
            return priceModifier;
        }

        /// <summary>
        /// Snapshots modifier and trend for each priced product. Value and price are not saved,
        /// because OnWorldBecameReady rebuilds them.
        /// </summary>
        public void OnSavegameSerialize()
        {
            _serializedPricingInfo = _pricingInfoByProduct.Select(kv => new SerializedPricingInfo()
            {
                product = SavegamePrefabIdentifier.Create(kv.Key),
                modifier = kv.Value.modifier,
                trend = kv.Value.trend
            }).ToList();
        }

        /// <summary>
        /// Savegame form of one product's market state, keyed by a prefab identifier that is
        /// resolved back to the product on load.
        /// </summary>
        [Serializable]
        internal class SerializedPricingInfo
        {
            public SavegamePrefabIdentifier product;
            public float modifier;
            public PriceTrend trend;
        }
    }

    [Serializable]
    public class ProductPricingInfo
    {
        public float value;
        public float price;
        public float modifier;
        public PriceTrend trend;
    }
}

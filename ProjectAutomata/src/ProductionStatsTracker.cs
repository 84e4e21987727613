/*
 * Tracks the active player's per-product production figures over a movable date window: produced
 * and used amounts, sales revenue and counts, production and distribution costs, profit and
 * markup. Buildings the player owns are registered as they appear, or all at once after a load,
 * which hooks their recipe changes, demolition and paid transport dispatches. Daily upkeep and
 * dispatch payments feed two per-product cost time trees bucketed by month, and UpdateCaches
 * recomputes every figure over the window from them and from the buildings and settlements, while
 * the public getters only read those caches. Time events drive the cycle: each day logs costs and
 * refreshes, each month shifts the window, and each year after the first trims old cost history.
 * The cost trees survive saves by being flattened into lists before serializing and rebuilt after
 * loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Singleton manager saved with the game; the two lists marked SavegameSerialized carry the
    /// cost history, while the maps and caches below are rebuilt from buildings and records.
    /// </summary>
    [SavegameManagerObject]
    public class ProductionStatsTracker : ManagerBehaviour<ProductionStatsTracker>, IWorldReadyListener, ILateWorldReadyListener
    {
        // Savegame copy of the production cost record of each product
        // used for profit computation
        [SavegameSerialized]
        private List<SerializedRecordEntry> _savegameProductCostRecord;

        // Savegame copy of the distribution cost record of each product
        // used for profit computation
        [SavegameSerialized]
        private List<SerializedRecordEntry> _savegameDistributionCostRecord;

        /// <summary>
        /// One flattened point of a cost tree: the product, the month-bucket date it was recorded
        /// under, and the summed value stored there.
        /// </summary>
        [Serializable]
        public class SerializedRecordEntry
        {
            public SavegamePrefabIdentifier product;
            public GameDate gameDate;
            public float value;
        }

        /// <summary>
        /// Per-product cost history; the combiner handed to TimeTree sums each new entry into the
        /// running total, so costs added under the same date accumulate.
        /// </summary>
        [SavegameSpecialSerialized]
        private class AggregatedCostTimeTree : TimeTree<float>
        {
            public AggregatedCostTimeTree() : base((total, newEntry) => total + newEntry) { }
        }

        // The range in which we are interested in tracking the statistics
        public GameDate dateFrom
        {
            // Clamps the stored start into MIN_DATE through today, so a window set before the
            // calendar start or in the future still reads as a valid range; with both defaults at
            // MIN_DATE the window is that single day until SetStatsTimeRange is called.
            get
            {
                if (_dateFrom < GameDate.MIN_DATE)
                    return GameDate.MIN_DATE;
                GameDate today = TimeManager.instance.today;
                if (_dateFrom > today)
                    return today;
                return _dateFrom;
            }

            private set { _dateFrom = value; }
        }

        public GameDate dateTo
        {
            // Clamped the same way as dateFrom; an end far in the future reads as today, so every
            // sum stops at the current date.
            get
            {
                if (_dateTo < GameDate.MIN_DATE)
                    return GameDate.MIN_DATE;
                GameDate today = TimeManager.instance.today;
                if (_dateTo > today)
                    return today;
                return _dateTo;
            }
            private set { _dateTo = value; }
        }

        /// <summary>
        /// Wraps _recipeUsers, the player's recipe users added by RegisterBuilding and removed by
        /// UnregisterBuilding.
        /// </summary>
        public ReadOnlyList<RecipeUser> recipeUsers => new ReadOnlyList<RecipeUser>(_recipeUsers);

        private GameDate currentMonthFirstDay
        {
            // Bucket key for every cost entry: all costs of a month are added under its first day,
            // so the window resolves costs by month. Example: today at year 2, month 5, day 17
            // gives year 2, month 5, day 1.
            get
            {
                GameDate today = TimeManager.instance.today;
                return new GameDate(today.Year, today.Month, 1);
            }
        }

        /// <summary>
        /// Computed on the first request per product and then served from _ingredientsValueCache,
        /// which nothing in this class clears.
        /// </summary>
        public float GetIngredientsValue(ProductDefinition product)
        {
            if (!_ingredientsValueCache.TryGetValue(product, out float ingredientsValue))
            {
                ingredientsValue = ComputeIngredientsValue(product);
                _ingredientsValueCache[product] = ingredientsValue;
            }

            return ingredientsValue;
        }

        /// <summary>
        /// Same lazy per-product caching as GetIngredientsValue, here for the product's own market
        /// value.
        /// </summary>
        public float GetProductValue(ProductDefinition product)
        {
            if (!_productValueCache.TryGetValue(product, out float productValue))
            {
                productValue = ComputeProductValue(product);
                _productValueCache[product] = productValue;
            }

            return productValue;
        }

        /// <summary>
        /// This getter and the ones below through GetProducedAmount only read caches filled by
        /// UpdateCaches, returning zero for any product the last refresh did not fill in.
        /// </summary>
        public float GetPriceSold(ProductDefinition product)
        {
            if (!_priceSoldCache.TryGetValue(product, out float priceSold))
                return 0.0f;
            return priceSold;
        }

        public float GetProductionCost(ProductDefinition product)
        {
            if (!_productionCostCache.TryGetValue(product, out float productionCost))
                return 0.0f;
            return productionCost;
        }

        public float GetDistributionCost(ProductDefinition product)
        {
            if (!_distributionCostCache.TryGetValue(product, out float distributionCost))
                return 0.0f;

            return distributionCost;
        }

        public float GetTotalCost(ProductDefinition product)
        {
            if (!_totalCostCache.TryGetValue(product, out float totalCost))
                return 0.0f;

            return totalCost;
        }

        public int GetUsedCount(ProductDefinition product)
        {
            if (!_usedCountCache.TryGetValue(product, out int usedCount))
                return 0;
            return usedCount;
        }

        public int GetSoldCount(ProductDefinition product)
        {
            if (!_soldCache.TryGetValue(product, out int soldCount))
                return 0;
            return soldCount;
        }

        /// <summary>
        /// Sales revenue minus total cost, as filled in by UpdateProductSalesCaches.
        /// </summary>
        public float GetProfit(ProductDefinition product)
        {
            if (!_profitCache.TryGetValue(product, out float profit))
                return 0.0f;

            return profit;
        }

        /// <summary>
        /// Revenue divided by total cost; zero when the product had no cost in the window.
        /// </summary>
        public float GetMarkup(ProductDefinition product)
        {
            if (!_markupCache.TryGetValue(product, out float markup))
                return 0.0f;

            return markup;
        }

        public int GetProducedAmount(ProductDefinition product)
        {
            if (!_producedAmountCache.TryGetValue(product, out int producedAmount))
                return 0;

            return producedAmount;
        }

        /// <summary>
        /// Appends the users whose current recipe yields the product; a list passed in keeps its
        /// earlier contents, and a product with no users adds nothing.
        /// </summary>
        public List<RecipeUser> GetRecipeUsersForProduct(ProductDefinition product, List<RecipeUser> preAlloc = null)
        {
            ListPool<RecipeUser>.GetIfNull(ref preAlloc);

            if (_productToRecipeUsers.TryGetValue(product, out List<RecipeUser> recipeUsers))
            {
                foreach (var recipeUser in recipeUsers)
                    preAlloc.Add(recipeUser);
            }

            return preAlloc;
        }

        /// <summary>
        /// Stores both bounds unclamped and recomputes every cache at once, so the getters reflect
        /// the new window immediately; clamping happens later in the property getters.
        /// </summary>
        public void SetStatsTimeRange(GameDate dateFrom, GameDate dateTo)
        {
            this.dateFrom = dateFrom;
            this.dateTo = dateTo;
            UpdateCaches();
        }

        /// <summary>
        /// On a loaded game every existing building is registered and the caches rebuilt here; in
        /// both cases the handlers that keep the tracker current from now on are hooked up.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                foreach (var building in BuildingManager.instance.buildingsList)
                    RegisterBuilding(building);

                UpdateCaches();
            }

            TimeManager.instance.onDayEnd += OnDayEnd;
            TimeManager.instance.onMonthStart += OnMonthStart;
            TimeManager.instance.onYearStart += OnYearStart;
            SettlementManager.instance.initialBuildCompleted += OnInitialBuildCompleted;
            BuildingManager.instance.OnBuildingRegistered += OnBuildingRegistered;
        }

        private void OnMonthStart(GameDate gameDate)
        {
            // Shifts the range by a fixed 30 days, not by calendar months, so the window drifts
            // against month boundaries over time. It moves the dates as set, not as clamped to the
            // calendar; the lifetime range, from MIN_DATE with an open end (the largest year), stays.
            if (_dateTo.Year < ushort.MaxValue)
            {
                dateFrom = _dateFrom.AddDays(30);
                dateTo = _dateTo.AddDays(30);
            }
            UpdateCaches();
        }

        /// <summary>
        /// Gives each product the share of its first recipe's output that it makes up, later used
        /// to split a recipe user's logged upkeep between its results. A product that does not
        /// appear in its own first recipe's results gets no weight.
        /// </summary>
        private void InitializeProductionCostWeights()
        {
            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                ReadOnlyList<Recipe> recipeList = RecipeDatabase.instance.GetRecipes(product);

                if (!recipeList.notNull || recipeList.count == 0)
                {
                    Debug.LogError("No recipe for product '" + product.name + "'!");
                    continue;
                }

                // Unsure about how we want to choose which recipe and how we want to handle different
                // recipes, but for now, assume the first one.
                Recipe recipe = recipeList[0];

                // Product cost attribution is done proportionally to the number of units of each result
                // produced from one cycle of the recipe.
                float totalUnits = 0;
                // Example: results with amounts 1 and 2 give totalUnits 1 + 2 = 3, so the
                // weights are 0.333 and 0.667.
                foreach (Product p in recipe.result.entries)
                    totalUnits += p.amount;
                // Stops at the first result entry for the product, so only that entry's amount
                // counts.
                foreach (Product p in recipe.result.entries)
                {
                    if (p._definition == product)
                    {
                        _productCostWeights[product] = p.amount / totalUnits;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// On loads the product set is rebuilt from the player's recipe users after the world-ready
        /// pass.
        /// </summary>
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                UpdateAvailableProducts();
            }
        }

        /// <summary>
        /// Each manager is checked first because it may already be destroyed when this one is;
        /// every handler added in OnWorldBecameReady is removed here.
        /// </summary>
        protected override void OnDestroy()
        {
            if (TimeManager.instance != null)
            {
                TimeManager.instance.onDayEnd -= OnDayEnd;
                TimeManager.instance.onMonthStart -= OnMonthStart;
                TimeManager.instance.onYearStart -= OnYearStart;
            }

            if (SettlementManager.instance != null)
                SettlementManager.instance.initialBuildCompleted -= OnInitialBuildCompleted;

            if (BuildingManager.instance != null)
                BuildingManager.instance.OnBuildingRegistered -= OnBuildingRegistered;

            base.OnDestroy();
        }

        /// <summary>
        /// Market value of all ingredients of one recipe cycle, per unit of this product. Example:
        /// ingredients of 2 at value 5 and 1 at value 2 sum to 12; a result count of 3 gives 4. A
        /// result count of zero makes the float division give infinity or NaN rather than throw.
        /// </summary>
        private float ComputeIngredientsValue(ProductDefinition product)
        {
            float ingredientsValue = 0.0f;
            Recipe recipe = GetProductRecipe(product);

            foreach (Product ingredient in recipe.ingredients)
            {
                ProductPricingInfo pricingInfo = GlobalMarket.instance.GetPricingInfo(ingredient.definition);
                ingredientsValue += pricingInfo.value * ingredient.amount;
            }

            return ingredientsValue / recipe.result.Count(product);
        }

        private float ComputeProductValue(ProductDefinition product)
        {
            return GlobalMarket.instance.GetPricingInfo(product).value;
        }

        /// <summary>
        /// Takes the first recipe without checking the list, the same choice
        /// InitializeProductionCostWeights makes.
        /// </summary>
        private Recipe GetProductRecipe(ProductDefinition product)

        {
            return RecipeDatabase.instance.GetRecipes(product)[0];
        }

        void OnInitialBuildCompleted(bool isLoadedFromSavegame)
        {
            UpdateCaches();
        }

        /// <summary>
        /// The day's costs are logged before the refresh so today's upkeep is already in the
        /// figures.
        /// </summary>
        void OnDayEnd(GameDate gameDate)
        {
            LogDailyProductionCost();
            UpdateCaches();
        }

        /// <summary>
        /// From the second year on, cost history from MIN_DATE up to this year-start date is
        /// removed from both records; produced, sold and used figures come from other objects and
        /// are untouched.
        /// </summary>
        void OnYearStart(GameDate gameDate)
        {
            if (gameDate.Year <= 1)
            {
                // This is the first year start. Don't clear records, because we want to capture all production
                return;
            }

            GameDate fromDate = GameDate.MIN_DATE;
            GameDate toDate = gameDate;

            ClearRecord(_productCostRecord, fromDate, toDate);
            ClearRecord(_distributionCostRecord, fromDate, toDate);
        }

        /// <summary>
        /// Applies the same range removal to every product's tree in the given record.
        /// </summary>
        void ClearRecord(Dictionary<ProductDefinition, AggregatedCostTimeTree> record, GameDate fromDate, GameDate toDate)
        {
            foreach (var timeTree in record.Values)
                timeTree.RemoveRange(fromDate, toDate);
        }

        /// <summary>
        /// Adds one day's share of each recipe user's active upkeep, the monthly total over 30, to
        /// the production record of every product the user is mapped to. A user whose recipe yields
        /// two products is logged under both, and the weights in UpdateCostCaches then split it.
        /// Example: upkeep 600 gives 20 per day under each product; weights 1/3 and 2/3 attribute
        /// about 6.7 and 13.3. Buildings without an Upkeep component add nothing.
        /// </summary>
        void LogDailyProductionCost()
        {
            foreach (var kv in _productToRecipeUsers)
            {
                ProductDefinition product = kv.Key;
                List<RecipeUser> recipeUserList = kv.Value;

                var aggregatedCost = _productCostRecord.GetSafe(product);

                foreach (RecipeUser recipeUser in recipeUserList)
                {
                    Upkeep upkeep = recipeUser.GetComponent<Upkeep>();
                    if (upkeep)
                    {
                        float costValue = upkeep.totalActiveMonthlyUpkeep / 30.0f;
                        aggregatedCost.Add(currentMonthFirstDay, costValue);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: produced amounts feed total cost, and total cost feeds profit and markup,
        /// so each step reads caches the earlier ones have just filled.
        /// </summary>
        void UpdateCaches()
        {
            UpdateProducedAmountCache();
            UpdateCostCaches();
            UpdateProductSalesCaches();
            UpdateUsedCountCache();
            UpdateSoldCache();
        }

        /// <summary>
        /// Fills produced amounts only for products with at least one mapped recipe user; a product
        /// whose user list has emptied keeps its last value.
        /// </summary>
        void UpdateProducedAmountCache()
        {
            GameDate dateFrom = this.dateFrom;
            GameDate dateTo = this.dateTo;

            foreach (var kv in _productToRecipeUsers)
            {
                if (kv.Value.Count > 0)
                {
                    int producedAmount = 0;
                    foreach (RecipeUser recipeUser in recipeUsers)
                        producedAmount += recipeUser.GetProducedInRange(kv.Key, dateFrom, dateTo);

                    _producedAmountCache[kv.Key] = producedAmount;
                }
            }
        }

        /// <summary>
        /// Recomputes production, distribution and total cost for every available product; the
        /// three caches are cleared first, so products that left _availableProducts read zero
        /// afterwards. The weights are built lazily on the first run.
        /// </summary>
        void UpdateCostCaches()
        {
            GameDate dateFrom = this.dateFrom;
            GameDate dateTo = this.dateTo;

            if (_productCostWeights.Count == 0)
                InitializeProductionCostWeights();

            // Two pooled scratch lists are reused across all products and returned at the end.
            List<float> productCostInRange = ListPool<float>.Get();
            List<float> distributionCostInRange = ListPool<float>.Get();
            _productionCostCache.Clear();
            _distributionCostCache.Clear();
            _totalCostCache.Clear();

            foreach (ProductDefinition product in _availableProducts)
            {
                var productionCostTree = _productCostRecord.GetSafe(product);
                productCostInRange.Clear();
                productionCostTree.GetInRange(dateFrom, dateTo, productCostInRange);

                // Crude way of attributing the costs
                float productionCost = 0;
                foreach (var kv in productCostInRange)
                {
                    productionCost += kv;
                }
                // Scales the full upkeep logged for the product down to its output share.
                productionCost *= _productCostWeights[product];

                // Distribution
                var distributionCostTree = _distributionCostRecord.GetSafe(product);
                distributionCostInRange.Clear();
                distributionCostTree.GetInRange(dateFrom, dateTo, distributionCostInRange);

                float distributionCost = 0;
                foreach (var kv in distributionCostInRange)
                {
                    distributionCost += kv;
                }

                float totalCost = productionCost + distributionCost;

                // Ingredient value is added only when some upkeep or transport cost exists and
                // something was produced. Example: production 250 plus distribution 50 is 300; 40
                // units at ingredient value 4 add 160, giving 460.
                if (totalCost > 0)
                {
                    int producedAmount = GetProducedAmount(product);
                    if (producedAmount > 0)
                    {
                        float ingredientsValue = GetIngredientsValue(product);
                        totalCost += producedAmount * ingredientsValue;
                    }
                }

                _productionCostCache[product] = productionCost;
                _distributionCostCache[product] = distributionCost;
                _totalCostCache[product] = totalCost;
            }

            ListPool<float>.Return(productCostInRange);
            ListPool<float>.Return(distributionCostInRange);
        }

        /// <summary>
        /// Revenue sums the player's sales in every settlement plus sales to State over the window;
        /// profit is revenue minus total cost and markup their ratio. Example: revenue 690 against
        /// cost 460 gives profit 230 and markup 1.5; with zero cost, markup is 0 and profit equals
        /// revenue.
        /// </summary>
        void UpdateProductSalesCaches()
        {
            GameDate dateFrom = this.dateFrom;
            GameDate dateTo = this.dateTo;

            foreach (ProductDefinition product in _availableProducts)
            {
                float priceSold = 0.0f;
                foreach (SettlementBase settlement in SettlementManager.instance.settlements)
                {
                    priceSold += settlement.productStatistics.GetSalesFigures(product, dateFrom, dateTo, Player.activeActor);
                }
                priceSold += State.instance.GetSalesFigures(product, dateFrom, dateTo);

                float totalCost = GetTotalCost(product);

                _priceSoldCache[product] = priceSold;
                _profitCache[product] = priceSold - totalCost;
                _markupCache[product] = totalCost > 0 ? priceSold / totalCost : 0;
            }
        }

        /// <summary>
        /// Estimates how many units of the product went into other products: for each recipe that
        /// consumes it, the output of its first result is turned into cycles and multiplied by the
        /// amount used per cycle. Example: a recipe making 2 units from 3 of this product, with 10
        /// units produced in range, gives 10 × 0.5 × 3 = 15. The sum over all recipes and
        /// registered users is rounded to the nearest integer.
        /// </summary>
        void UpdateUsedCountCache()
        {
            GameDate dateFrom = this.dateFrom;
            GameDate dateTo = this.dateTo;

            foreach (ProductDefinition product in _availableProducts)
            {
                float usedCount = 0;

                // Check all recipes that use this product
                foreach (Recipe recipe in RecipeDatabase.instance.GetRecipesWhereProductIsUsed(product))
                {
                    // Recipes without a result have no output to count from and are skipped.
                    if (recipe.firstResult == null)
                    {
                        continue;
                    }

                    float unitsPerProductFirstResult = 1f / recipe.result.entries[0].amount;

                    // Check every user that can produce this recipe
                    foreach (RecipeUser recipeUser in _recipeUsers)
                    {
                        // Check this recipe's ingredients: if it uses this product, add the number produced to the used count
                        int productIngredientQuantity = 0;
                        // Only the first ingredient entry naming the product counts; the quantity
                        // stays zero if none does.
                        foreach (Product ingredient in recipe.ingredients)
                        {
                            if (ingredient.definition == product)
                            {
                                productIngredientQuantity += ingredient.amount;
                                break;
                            }
                        }

                        int producedCount = recipeUser.GetProducedInRange(recipe.firstResult, dateFrom, dateTo);
                        usedCount += producedCount * unitsPerProductFirstResult * productIngredientQuantity;
                    }
                }

                _usedCountCache[product] = Mathf.RoundToInt(usedCount);
            }
        }

        /// <summary>
        /// Unit-count counterpart of the revenue sum: the player's sales in every settlement plus
        /// sales to State.
        /// </summary>
        void UpdateSoldCache()
        {
            GameDate dateFrom = this.dateFrom;
            GameDate dateTo = this.dateTo;

            foreach (ProductDefinition product in _availableProducts)
            {
                int soldCount = 0;
                foreach (SettlementBase settlement in SettlementManager.instance.settlements)
                {
                    soldCount += settlement.productStatistics.GetSoldCount(product, dateFrom, dateTo, Player.activeActor);
                }

                soldCount += State.instance.GetSoldCount(product, dateFrom, dateTo);

                _soldCache[product] = soldCount;
            }
        }

        void OnBuildingRegistered(Building building)
        {
            RegisterBuilding(building);
        }

        void OnBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            UnregisterBuilding(building);
        }

        /// <summary>
        /// Ignores buildings the active player does not own. Hooks demolition, recipe changes and
        /// paid dispatches; a recipe user with a recipe already set is mapped right away, and one
        /// without waits for onRecipeChanged.
        /// </summary>
        void RegisterBuilding(Building building)
        {
            if (!building.GetOwner().Equals(Player.activeActor))
                return;

            building.onDemolish += OnBuildingDemolished;

            RecipeUser recipeUser = building.GetComponent<RecipeUser>();

            if (recipeUser)
            {
                _recipeUsers.Add(recipeUser);
                recipeUser.onRecipeChanged.AddListener(OnRecipeUserRecipeChanged);

                // Initial cache
                if (recipeUser.currentRecipe)
                {
                    UpdateProductToRecipeUsersMap(recipeUser, null, recipeUser.currentRecipe);
                    UpdateAvailableProducts();
                }
            }

            BuildingTransportManager transport = building.GetComponent<BuildingTransportManager>();

            if (transport)
            {
                transport.paidForDispatch += OnPaidForDispatch;
            }
        }

        /// <summary>
        /// Reverses RegisterBuilding: unhooks transport, unmaps the current recipe's products,
        /// drops the user, and unhooks demolition last.
        /// </summary>
        void UnregisterBuilding(Building building)
        {
            BuildingTransportManager transport = building.GetComponent<BuildingTransportManager>();

            if (transport)
            {
                transport.paidForDispatch -= OnPaidForDispatch;
            }

            RecipeUser recipeUser = building.GetComponent<RecipeUser>();

            if (recipeUser)
            {
                // This stats tracker will not flush out already recorded data, since the building produced them

                if (recipeUser.currentRecipe)
                {
                    foreach (Product product in recipeUser.currentRecipe.result)
                        _productToRecipeUsers.GetSafe(product.definition).Remove(recipeUser);
                }

                recipeUser.onRecipeChanged.RemoveListener(OnRecipeUserRecipeChanged);
                _recipeUsers.Remove(recipeUser);
            }

            building.onDemolish -= OnBuildingDemolished;
        }

        void OnRecipeUserRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
        {
            UpdateProductToRecipeUsersMap(recipeUser, oldRecipe, newRecipe);
            UpdateAvailableProducts();
        }

        /// <summary>
        /// Moves the user from the products of its old recipe to those of the new one; a null old
        /// recipe is the initial registration and a null new one a cleared recipe.
        /// </summary>
        void UpdateProductToRecipeUsersMap(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
        {
            if (oldRecipe != null)
            {
                foreach (Product product in oldRecipe.result)
                    _productToRecipeUsers.GetSafe(product.definition).Remove(recipeUser);
            }

            if (newRecipe != null)
            {
                foreach (Product product in newRecipe.result)
                    _productToRecipeUsers.GetSafe(product.definition).Add(recipeUser);
            }

            UpdateAvailableProducts();
        }

        /// <summary>
        /// Rebuilds the set from every recipe each player recipe user knows, not only the one it
        /// runs, so a product counts once any owned building could make it; the HashSet drops
        /// duplicates.
        /// </summary>
        void UpdateAvailableProducts()
        {
            _availableProducts.Clear();

            foreach (RecipeUser ru in Player.activeActor.buildings.recipeUsers)
            {
                foreach (Recipe recipe in ru.knownRecipes)
                {
                    foreach (Product product in recipe.result)
                        _availableProducts.Add(product.definition);
                }
            }
        }

        /// <summary>
        /// Each paid dispatch adds its amount to the dispatched product's distribution record under
        /// the current month.
        /// </summary>
        void OnPaidForDispatch(BuildingTransportManager transport, TransportRequestHandle request, Vehicle vehicle, float amount)
        {
            var productCostTimeTree = _distributionCostRecord.GetSafe(request.product);
            productCostTimeTree.Add(currentMonthFirstDay, amount);
        }

        // Savegame
        public void OnSavegameSerialize()
        {
            // Flattens both cost records into the serialized lists just before saving.
            _savegameProductCostRecord = GetSavegameListForRecordDictionary(_productCostRecord);
            _savegameDistributionCostRecord = GetSavegameListForRecordDictionary(_distributionCostRecord);
        }

        /// <summary>
        /// Emits one entry per stored date of each product's tree, with the product as a prefab
        /// identifier so it can be resolved again on load.
        /// </summary>
        private List<SerializedRecordEntry> GetSavegameListForRecordDictionary(Dictionary<ProductDefinition, AggregatedCostTimeTree> dictionary)
        {
            List<SerializedRecordEntry> serializedList = new List<SerializedRecordEntry>();

            foreach (var kv in dictionary)
            {
                SavegamePrefabIdentifier productIdentifier = SavegamePrefabIdentifier.Create<ProductDefinition>(kv.Key);
                foreach (var aggregatedCostEntryKv in kv.Value)
                {
                    serializedList.Add(new SerializedRecordEntry()
                    {
                        product = productIdentifier,
                        gameDate = aggregatedCostEntryKv.Key,
                        value = aggregatedCostEntryKv.Value
                    });
                }
            }
            return serializedList;
        }

        /// <summary>
        /// Rebuilds both cost records from the lists read from the savegame.
        /// </summary>
        public void AfterSavegameLoad()
        {
            // Rebuild records
            RestoreRecordDictionaryFromSavegameList(_productCostRecord, ref _savegameProductCostRecord);
            RestoreRecordDictionaryFromSavegameList(_distributionCostRecord, ref _savegameDistributionCostRecord);
        }

        /// <summary>
        /// Resolves each identifier back to its product and adds the value at its date; the list is
        /// then set to null through the ref, releasing the loaded copy until the next save builds a
        /// new one.
        /// </summary>
        private void RestoreRecordDictionaryFromSavegameList(Dictionary<ProductDefinition, AggregatedCostTimeTree> dictionary, ref List<SerializedRecordEntry> savegameList)
        {
            foreach (var serializedEntry in savegameList)
            {
                ProductDefinition product = (ProductDefinition)serializedEntry.product.GetPrefab();
                var aggregatedCostTimeTree = dictionary.GetSafe(product);
                aggregatedCostTimeTree.Add(serializedEntry.gameDate, serializedEntry.value);
            }

            savegameList = null; // Delete
        }

        /// <summary>
        /// Recipe users of buildings owned by the active player, added in RegisterBuilding.
        /// </summary>
        private List<RecipeUser> _recipeUsers = new List<RecipeUser>();

        /// <summary>
        /// Per-product output share from InitializeProductionCostWeights, read for every available
        /// product in UpdateCostCaches.
        /// </summary>
        private Dictionary<ProductDefinition, float> _productCostWeights = new Dictionary<ProductDefinition, float>();
        /// <summary>
        /// Product to the registered users whose current recipe yields it; drives daily upkeep
        /// logging and produced amounts.
        /// </summary>
        private Dictionary<ProductDefinition, List<RecipeUser>> _productToRecipeUsers = new Dictionary<ProductDefinition, List<RecipeUser>>();
        /// <summary>
        /// Products any owned building could make; the set over which the cost, sales, used and
        /// sold caches are computed.
        /// </summary>
        private HashSet<ProductDefinition> _availableProducts = new HashSet<ProductDefinition>();

        /// <summary>
        /// Cost histories bucketed by month start: upkeep from LogDailyProductionCost and dispatch
        /// payments from OnPaidForDispatch; these are what saves carry.
        /// </summary>
        private Dictionary<ProductDefinition, AggregatedCostTimeTree> _productCostRecord = new Dictionary<ProductDefinition, AggregatedCostTimeTree>();
        private Dictionary<ProductDefinition, AggregatedCostTimeTree> _distributionCostRecord = new Dictionary<ProductDefinition, AggregatedCostTimeTree>();

        /// <summary>
        /// Filled lazily by their getters rather than by UpdateCaches.
        /// </summary>
        private Dictionary<ProductDefinition, float> _ingredientsValueCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _productValueCache = new Dictionary<ProductDefinition, float>();
        /// <summary>
        /// The remaining caches are recomputed by UpdateCaches and only read by the getters.
        /// </summary>
        private Dictionary<ProductDefinition, float> _priceSoldCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _productionCostCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _distributionCostCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _totalCostCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _profitCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _markupCache = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, int> _producedAmountCache = new Dictionary<ProductDefinition, int>();
        private Dictionary<ProductDefinition, int> _usedCountCache = new Dictionary<ProductDefinition, int>();
        private Dictionary<ProductDefinition, int> _soldCache = new Dictionary<ProductDefinition, int>();

        /// <summary>
        /// Stored bounds, unclamped; the dateFrom and dateTo properties clamp them when read.
        /// </summary>
        private GameDate _dateFrom = GameDate.MIN_DATE;
        private GameDate _dateTo = GameDate.MIN_DATE;
    }
}

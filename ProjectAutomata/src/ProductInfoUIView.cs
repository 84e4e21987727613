/*
 * Builds the product list for the active player. On each enable it clears and rebuilds the
 * collections from every ProductDefinition in GameData, one collection per top-level category.
 * Unless ShowAllProducts is set, only products that the player's buildings currently output are
 * kept. The view also owns a time filter, which it turns into a start and end date passed to
 * ProductionStatsTracker; Awake starts it at this month. Building hooks from the base class get
 * filters, but ProcessBuilding does nothing, so buildings never add product rows. While enabled,
 * TimeManager's onDayEnd refreshes the selected collections daily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectAutomata
{
    public class ProductInfoUIView : AnalysisCollectionUIView<ProductAnalysisViewCollection, ProductAnalysisView, ProductCategory>
    {
        public EntryColorPalette entryColorPalette;
        public bool ShowAllProducts;

        /// <summary>
        /// True once at least one collection is selected.
        /// </summary>
        public bool anyCollectionVisible => selectedCollections.Count > 0;

        [Serializable]
        public class EntryColorPalette
        {
            public Color zeroEntryColor = Color.white;
            public Color positiveEntryColor = Color.white;
            public Color negativeEntryColor = Color.white;
        }

        public TimeFilteringOptions timeFilter { get; private set; }
        public enum TimeFilteringOptions
        {
            LIFETIME = 0,
            THIS_MONTH = 1,
            LAST_MONTH = 2,
            LAST_TWELVE_MONTHS = 3
        }

        public bool isLifetimeFilterSelected => timeFilter == TimeFilteringOptions.LIFETIME;
        public bool isThisMonthFilterSelected => timeFilter == TimeFilteringOptions.THIS_MONTH; 
        public bool isLastMonthFilterSelected => timeFilter == TimeFilteringOptions.LAST_MONTH;
        public bool isLastTwelveMonthsFilterSelected => timeFilter == TimeFilteringOptions.LAST_TWELVE_MONTHS; 


        private void Awake()
        {
            // Awake runs before OnEnable, so the tracker's range is set before the first rebuild
            // and refresh. This requires TimeManager.instance to exist already.
            SetTimeFilter(TimeFilteringOptions.THIS_MONTH);
        }

        private void OnEnable()
        {
            // Clearing first stops a re-enable from stacking a second set of collections.
            collections.Clear();
            Initialize();
            UpdateValues(TimeManager.instance.today);

            TimeManager.instance.onDayEnd += UpdateValues;
        }

        private void OnDisable()
        {
            if (TimeManager.instance != null)
            {
                TimeManager.instance.onDayEnd -= UpdateValues;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // A null set means no filter: every product is listed.
            HashSet<ProductDefinition> producedProducts = null;
            if (!ShowAllProducts)
            {
                producedProducts = new HashSet<ProductDefinition>();
                foreach (var building in BuildingManager.instance.buildingsList)
                {
                    // Compares buildingOwner directly with the active actor.
                    if (building.buildingOwner == Player.activeActor)
                    {
                        var recipeUser = building.GetComponent<RecipeUser>();
                        // Buildings without a RecipeUser or without a current recipe contribute
                        // nothing. Every output of a current recipe is counted.
                        if (recipeUser && recipeUser.currentRecipe)
                        {
                            foreach (var output in recipeUser.currentRecipe.result)
                            {
                                producedProducts.Add(output.definition);
                            }
                        }
                    }
                }
            }

            // Fill collections with every product we can find
            // Create one collection per major category, 
            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                if (producedProducts == null || producedProducts.Contains(product))
                {
                    var newView = new ProductAnalysisView(product, entryColorPalette);

                    // Takes the first collection whose top-level category contains the product. If
                    // there is none, a new collection is started with this view. If there is one,
                    // the view is added unless a view for the same definition is already there, so
                    // repeated Initialize calls add no duplicates.
                    var collection = collections.Find(c => c.Belongs(product));
                    if (collection == null)
                    {
                        collections.Add(new ProductAnalysisViewCollection(newView));
                    }
                    else if (collection.views.Find(pav => pav.definition == product) == null)
                    {
                        collection.views.Add(newView);
                    }
                }
            }

            // Select the first category that's highlighted
            var selectedCategory = Array.Find(allowedCategories, ac => ac.selected);
            if (selectedCategory != null)
            {
                SelectCategory(selectedCategory.dataCategory);
            }
        }

        public void ToggleShowAll()
        {
            ShowAllProducts = !ShowAllProducts;
            Initialize();
        }

        protected override void UpdateValues(GameDate gd)
        {
            foreach(var collection in selectedCollections)
            {
                collection.Update(gd);
            }
        }

        protected override bool FilterOwner(Building building) => building.GetOwner() == Player.activeActor;

        protected override bool FilterCategory(Building building, out ProductionUICategory category)
        {
            category = null;
            var recipeUser = building.GetComponent<RecipeUser>();
            if(recipeUser)
            {
                // Judged by the building's current output category: the first allowed category
                // containing it wins.
                category = Array.Find(allowedCategories, cat => recipeUser.currentOutput.category.IsInCategory(cat.dataCategory));
            }
            return category != null;
        }

        protected override void ProcessBuilding(Building building)
        {
            // Products listing only cares about owning player!
        }

        public void TimeFilterLifetime()
        {
            SetTimeFilter(TimeFilteringOptions.LIFETIME);
        }

        public void TimeFilterThisMonth()
        {
            SetTimeFilter(TimeFilteringOptions.THIS_MONTH);
        }

        public void TimeFilterLastMonth()
        {
            SetTimeFilter(TimeFilteringOptions.LAST_MONTH);
        }

        public void TimeFilterLastTwelveMonths()
        {
            SetTimeFilter(TimeFilteringOptions.LAST_TWELVE_MONTHS);
        }

        private void SetTimeFilter(TimeFilteringOptions timeFilter)
        {
            this.timeFilter = timeFilter;
            
            var today = TimeManager.instance.today;
            var firstOfMonth = new GameDate(today.Year, today.Month, 1);
            // This month's end is always taken as day 30. For example, any day in month 3 gives
            // the range day 1 to day 30 of month 3.
            var endOfMonth = new GameDate(today.Year, today.Month, 30);
            GameDate start;
            GameDate end;

            switch (timeFilter)
            {
                case TimeFilteringOptions.LIFETIME:
                    start = GameDate.MIN_DATE;
                    // Lifetime spans from GameDate.MIN_DATE to day 1, month 1 of year 65535.
                    end = new GameDate(ushort.MaxValue, 1, 1);
                    break;
                case TimeFilteringOptions.THIS_MONTH:
                    start = firstOfMonth;
                    end = endOfMonth;
                    break;
                case TimeFilteringOptions.LAST_MONTH:
                    // Both ends shift back by one GamePeriod.month.
                    start = firstOfMonth - GamePeriod.month;
                    end = endOfMonth - GamePeriod.month;
                    break;
                case TimeFilteringOptions.LAST_TWELVE_MONTHS:
                    // Starts one GamePeriod.year before this month's first day and ends at this
                    // month's day 30.
                    start = firstOfMonth - GamePeriod.year;
                    end = endOfMonth;
                    break;
                default:
                    // The field is already stored at this point, but the tracker's range is left
                    // unchanged.
                    return;
            }

            ProductionStatsTracker.instance.SetStatsTimeRange(start, end);
        }
    }
}

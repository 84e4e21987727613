/*
 * Groups product views under one top-level category, fixed from the first view's product, and
 * sorts them on request. Each ordering method sorts by one property using a direction flag passed
 * by reference. The flag flips after every sort, so repeated requests alternate direction, and the
 * views are then renumbered. Ordering by price sold and ordering by markup share one flag, so
 * switching between them continues the same alternation.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    public class ProductAnalysisViewCollection : AnalysisViewCollection<ProductAnalysisView>
    {
        public ProductAnalysisViewCollection(ProductAnalysisView view)
        {
            views.Add(view);
            // The category never changes after construction, so membership is always judged
            // against the first product's top-level category.
            topLevelCategory = view.definition.category.TopLevelCategory();
        }

        /// <summary>
        /// Lets callers test a definition before any view for it exists, as ProductInfoUIView does.
        /// </summary>
        public bool Belongs(ProductDefinition def) => def.category.IsInCategory(topLevelCategory);

        #region Ordering
        public void OrderByName()
        {
            Order(v => v.productName, ref ascendingByName);
        }

        public void OrderByProductValue()
        {
            Order(v => v.productValue, ref ascendingByLastMonthProduction);
        }

        public void OrderByIngredientsValue()
        {
            Order(v => v.ingredientsValue, ref ascendingByLastYearProduction);
        }

        public void OrderByProductionCost()
        {
            Order(v => v.productionCost, ref ascendingByLastMonthSales);
        }

        public void OrderByDistributionCost()
        {
            Order(v => v.distributionCost, ref ascendingByLastYearSales);
        }

        public void OrderByTotalCost()
        {
            Order(v => v.totalCost, ref ascendingByLastMonthConsumption);
        }

        public void OrderByProfit()
        {
            Order(v => v.profit, ref ascendingByLastYearConsumption);
        }

        public void OrderByPriceSold()
        {
            Order(v => v.priceSold, ref ascendingByMarketValue);
        }

        public void OrderByMarkup()
        {
            Order(v => v.markup, ref ascendingByMarketValue);
        }

        private void Order<T>(System.Func<ProductAnalysisView, T> selector, ref bool ascending)
        {
            // Flags start false, so the first sort on any key is descending and the next is
            // ascending. OrderBy and OrderByDescending keep equal keys in their current order.
            views = (ascending ? views.OrderBy(selector) : views.OrderByDescending(selector)).ToList();
            ascending = !ascending;
            UpdateIndices();
        }

        private void UpdateIndices()
        {
            for (var i = 0; i < views.Count; ++i)
            {
                // Keeps each view's index equal to its list position after a sort.
                views[i].index = i;
            }
        }

        private bool ascendingByName;
        private bool ascendingByLastMonthProduction;
        private bool ascendingByLastYearProduction;
        private bool ascendingByLastMonthSales;
        private bool ascendingByLastYearSales;
        private bool ascendingByLastMonthConsumption;
        private bool ascendingByLastYearConsumption;
        private bool ascendingByMarketValue;

        #endregion

        #region Overrides 

        public override string name => topLevelCategory.categoryName;

        public override bool Belongs(ProductAnalysisView analysisView) => analysisView.definition.category.IsInCategory(topLevelCategory);

        public override void RemoveView(ProductAnalysisView view)
        {
            // Removes by reference, since ProductAnalysisView does not override Equals.
            views.Remove(view);
        }

        public override void Update(GameDate gd)
        {
            foreach (var view in views)
            {
                view.Update(gd);
            }
        }

        #endregion 
    }
}

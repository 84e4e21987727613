/*
 * Groups building analysis views whose buildings share one prefab, taking the prefab and top-level
 * category from the first view given to the constructor. A view belongs when its building has the
 * same prefab, and removal drops every view for a given building. Each sort command reorders the
 * views by one column, alternates its direction per column on every call, and rewrites each view's
 * index. Enable and disable commands act on all views together, and Update passes the game date to
 * each view.
 */
using System;
using System.Linq;

namespace ProjectAutomata {

    public class BuildingAnalysisViewCollection : AnalysisViewCollection<BuildingAnalysisView> {
        private Building prefab;

        /// <summary>
        /// Each flag holds the direction of the next sort for its column; because it starts false,
        /// the first sort of a column is descending.
        /// </summary>
        bool ascendingByName = false; 
        bool ascendingByLastYearExpenses = false; 
        bool ascendingByLastMonthExpenses = false;
        bool ascendingByLastYearEfficiency = false;
        bool ascendingByLastMonthEfficiency = false;

        /// <summary>
        /// Returns true for an empty collection, since no view can fail the check.
        /// </summary>
        public bool allEnabled {
            get {
                foreach (BuildingAnalysisView bav in views) {
                    if (!bav.buildingEnabled) {
                        return false;
                    }
                }
                return true;
            }

        }

        public BuildingAnalysisViewCollection(BuildingAnalysisView analysisView) {
            this.prefab = analysisView.building.prefab;
            this.topLevelCategory = analysisView.building.category.TopLevelCategory();
            this.views.Add(analysisView);
        }

        public void ToggleAll() {
            // Example: with views enabled, enabled, disabled, allEnabled is false so all three are
            // enabled; a second call then disables all three.
            if (allEnabled) {
                DisableAll();
            } else {
                EnableAll();
            }
        }

        public void EnableAll() {
            foreach (BuildingAnalysisView bav in views) {
                bav.EnableBuilding();
            }
        }

        public void DisableAll() {
            foreach (BuildingAnalysisView bav in views) {
                bav.DisableBuilding();
            }
        }

        public override string name => prefab.buildingName;

        public bool Belongs(Building building) {
            return this.prefab == building.prefab;
        }

        public override bool Belongs(BuildingAnalysisView view) {
            return Belongs(view.building);
        }

        public void RemoveView(Building building) {
            // Removes every view for that building instance, not only the first.
            this.views.RemoveAll((BuildingAnalysisView bav) => bav.building == building);
        }

        public override void RemoveView(BuildingAnalysisView view) {
            RemoveView(view.building);
        }

        public void OrderByName() { Order(v => v.name, ref ascendingByName); }
        public void OrderByLastYearEfficiency() { Order(v => v.lastYearEfficiency, ref ascendingByLastYearEfficiency); }
        public void OrderByLastMonthEfficiency() { Order(v => v.lastMonthEfficiency, ref ascendingByLastMonthEfficiency); }
        public void OrderByLastMonthExpenses() { Order(v => v.lastMonthExpenses, ref ascendingByLastMonthExpenses); }
        public void OrderByLastYearExpenses() { Order(v => v.lastYearExpenses, ref ascendingByLastYearExpenses); }

        private void Order<T>(Func<BuildingAnalysisView, T> selector, ref bool ascending) {
            // OrderBy and OrderByDescending are stable, so tied views keep their relative order;
            // ToList replaces views with a new list.
            views = (ascending ? views.OrderBy(selector) : views.OrderByDescending(selector)).ToList();
            // The flag flips after sorting, so repeated calls on one column alternate descending,
            // ascending, descending.
            ascending = !ascending;
            // Indices are rewritten after every reorder so that views[i].index equals i.
            UpdateIndices();
        }

        private void UpdateIndices() {
            for (int i = 0; i < views.Count; i++)
                views[i].index = i;
        }

        public override void Update(GameDate gd) {
             this.views.ForEach(delegate(BuildingAnalysisView bav) {
                bav.Update(gd);
            });
        }
    }
}

/*
 * Groups buildings into analysis collections for a panel that filters by top-level category.
 * Initialize builds the allowed categories from game data, empties the collections, and then
 * passes every building from the building manager through TryAddBuilding. Buildings that pass the
 * owner and category filters go to the subclass's ProcessBuilding, and their category is recorded
 * once. SelectCategory narrows the collections to one top-level category, marks the matching
 * allowed category, and asks the subclass to refresh values for today's date. SelectCategory reads
 * allowedCategories, so Initialize has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class AnalysisCollectionUIView<TCollection, TItem, TCategory> : MonoBehaviour 
        where TCollection : AnalysisViewCollection<TItem> 
        where TCategory : DataCategory {

        [SerializeField]
        protected AnalysisItems analysisItems = null;
        [NonSerialized]
        public ProductionUICategory[] allowedCategories = new ProductionUICategory[0];
        public List<ProductionUICategory> categories = new List<ProductionUICategory>();
        public List<TCollection> collections = new List<TCollection>();
        public List<TCollection> selectedCollections = new List<TCollection>();
        
        protected abstract void ProcessBuilding(Building building);

        protected abstract bool FilterCategory(Building building, out ProductionUICategory category);

        protected abstract bool FilterOwner(Building building);

        protected abstract void UpdateValues(GameDate gd);

        public virtual void SelectCategory(DataCategory cat) {
            selectedCollections = new List<TCollection>();
            // A collection is kept when its top-level category compares == to cat, so passing a
            // non-top-level category selects nothing.
            this.selectedCollections = this.collections.FindAll(delegate(TCollection bc) {
                return bc.topLevelCategory == cat;
            });
            // Each allowed category whose dataCategory equals cat is flagged, and all the others
            // are cleared.
            Array.ForEach<ProductionUICategory>(this.allowedCategories, delegate(ProductionUICategory bc) {
                bc.selected = (bc.dataCategory == cat);
            });
            UpdateValues(ManagerBehaviour<TimeManager>.instance.today);
        }

        public virtual void Initialize() {
            var cats = GameData.instance.GetAssets<TCategory>();
            allowedCategories = cats.Where(c => c.visibleInProductionPanel).Select(c => new ProductionUICategory {
                dataCategory = c,
                icon = c.svgIcon
            }).ToArray();
            // The asset list comes from a pool, so it is handed back only after ToArray has copied
            // what the lazy query needs out of it.
            ListPool<TCategory>.Return(cats);

            // The collections are emptied before the buildings are offered again, so calling
            // Initialize again does not stack old entries.
            collections.Clear();
            foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList) 
                TryAddBuilding(building);
        }

        protected virtual void TryAddBuilding(Building building) {
            ProductionUICategory category = null;
            // FilterCategory runs only for buildings that pass FilterOwner, so category stays null
            // when the owner check fails.
            if (!FilterOwner(building) || !FilterCategory(building, out category))
                return;

            ProcessBuilding(building);

            // Contains keeps the list free of duplicates, comparing ProductionUICategory instances
            // by reference.
            if (!categories.Contains(category))
                categories.Add(category);
        }
    }
}

/*
 * Lists the active player's buildings, grouped into BuildingAnalysisViewCollection entries. It is
 * fed by BuildingManager registration and destruction events and by each building's owner-change
 * event. TryAddBuilding hooks the owner handler before handing the building to the base class, and
 * this class supplies the owner and category filters and ProcessBuilding. ProcessBuilding places a
 * view in the first collection that accepts it, or starts a new one. While enabled, TimeManager's
 * onDayEnd refreshes only the selected collections. OnDestroy unhooks both the manager events and
 * every building's owner handler.
 */
using System;
using TMPro;

namespace ProjectAutomata
{
    public class BuildingInfoUIView : AnalysisCollectionUIView<BuildingAnalysisViewCollection, BuildingAnalysisView, BuildingCategory>
    {
        public override void Initialize()
        {
            base.Initialize();
            if (BuildingManager.instance)
            {
                BuildingManager.instance.OnBuildingRegistered += TryAddBuilding;
                BuildingManager.instance.OnBuildingDestroyed += TryRemoveBuilding;
            }

            // Select the first category that's highlighted
            var selectedCategory = Array.Find(allowedCategories, ac => ac.selected);
            // If no allowed category is marked selected, no category is selected here.
            if (selectedCategory != null)
            {
                SelectCategory(selectedCategory.dataCategory);
            }
        }

        /// <summary>
        /// Every building is watched, so it is added once it comes to the active player and removed
        /// once it leaves the player.
        /// </summary>
        private void OnOwnerChanged(IActorOwned owned, IActor oldOwner, IActor newOwner) 
        {
            var building = owned as Building;
            if (building)
            {
                // Only a real transfer counts. If both owners are the player, or neither is, the
                // building is left as it is.
                if (FilterOwner(newOwner) && !FilterOwner(oldOwner))
                {
                    TryAddBuilding(building);
                    // TryAddBuilding gave this building a second owner-change handler, so that
                    // one is removed here.
                    building.onOwnerChanged -= OnOwnerChanged;
                }
                else if (FilterOwner(oldOwner) && !FilterOwner(newOwner))
                {
                    TryRemoveBuilding(building);
                }
            }
        }

        /// <summary>
        /// Every building gets the owner handler first, so a later transfer to or from the player
        /// still adds or removes it.
        /// </summary>
        protected override void TryAddBuilding(Building building)
        {
            building.onOwnerChanged += OnOwnerChanged;

            base.TryAddBuilding(building);
        }

        protected override bool FilterCategory(Building building, out ProductionUICategory category)
        {
            // Picks the first allowed category whose data category contains the building's
            // category. A building with a null category never matches.
            category = Array.Find(allowedCategories, c => building.category != null && building.category.IsInCategory(c.dataCategory));
            return category != null;
        }

        protected override bool FilterOwner(Building building) => FilterOwner(building.GetOwner());

        private bool FilterOwner(IActor actor)
        {
            // Reference comparison against Player.activeActor.
            return actor == Player.activeActor;
        }

        protected override void ProcessBuilding(Building building)
        {
            // Stops at the first collection that accepts the building, so a building is never
            // listed in two collections.
            var found = false;
            foreach (var collection in collections)
            {
                if (collection.Belongs(building))
                {
                    collection.views.Add(new BuildingAnalysisView(building, analysisItems));
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // The new collection starts with this building's view as its first member.
                var newCollection = new BuildingAnalysisViewCollection(new BuildingAnalysisView(building, analysisItems));
                collections.Add(newCollection);
            }
        }

        protected override void UpdateValues(GameDate gd)
        {
            // Unselected collections are not refreshed here, so their values stay as they were
            // until they are selected and the next update runs.
            foreach(var collection in selectedCollections)
            {
                collection.Update(gd);
            }
        }

        private void TryRemoveBuilding(Building building)
        {
            // Only buildings in an allowed category can be in a collection, so other buildings
            // skip the search.
            if (FilterCategory(building, out _))
            {
                foreach (var collection in collections)
                {
                    if (collection.Belongs(building))
                    {
                        collection.RemoveView(building);
                    }
                }
                // Empty collections are dropped from both lists. selectedCollections may be null,
                // hence the conditional call.
                collections.RemoveAll(bc => bc.empty);
                selectedCollections?.RemoveAll(bc => bc.empty);
            }
        }

        private void Start()
        {
            Initialize();
        }

        private void OnEnable()
        {
            // Select the first category that's highlighted
            var selectedCategory = categories.Find(bc => bc.selected);
            if (selectedCategory != null)
            {
                SelectCategory(selectedCategory.dataCategory);
            }

            // Refreshes at once so the shown values don't wait for the day to end. The
            // subscription below then keeps them current daily.
            UpdateValues(TimeManager.instance.today);

            TimeManager.instance.onDayEnd += UpdateValues;
        }

        private void OnDisable()
        {
            // Unity's null check skips the unsubscribe once TimeManager has been destroyed.
            if (TimeManager.instance)
                TimeManager.instance.onDayEnd -= UpdateValues;

        }

        private void OnDestroy()
        {
            if (BuildingManager.instance)
            {
                BuildingManager.instance.OnBuildingRegistered -= TryAddBuilding;
                BuildingManager.instance.OnBuildingDestroyed -= TryRemoveBuilding;

                // Every building carries the owner handler, so each is unsubscribed here.
                foreach (var b in BuildingManager.instance.buildingsList)
                {
                    b.onOwnerChanged -= OnOwnerChanged;
                }
            }
        }
    }
}

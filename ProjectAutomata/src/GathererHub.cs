/*
 * Runs a recipe by delegating the actual work to harvester modules owned through its ModuleOwner.
 * When production is requested it picks the first harvester that can start and suits the recipe,
 * consumes ingredients only if that harvester has no progress yet, starts it and returns the
 * harvester's own production delegate for the recipe user to tick. Results go either into the
 * hub's storage or, when productionIsDeliveredToHub is set, are left to the harvesters. Selecting
 * a recipe updates the module prefab and can replace every module of another type with the
 * recipe's first required module.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    // GATHERER HUB (Farm, )
    [Serializable]
    public class GathererHub : RecipeUser
    {
        /// <summary>
        /// When set, choosing a recipe with required modules replaces any module built from a
        /// different prefab.
        /// </summary>
        public bool rebuildHarvestersAccordingToRecipe = false;
        /// <summary>
        /// When set, the hub neither reserves nor delivers results itself.
        /// </summary>
        public bool productionIsDeliveredToHub = false;

        LazyComponentRef<ModuleOwner> _moduleOwner; // reference to ModuleOwner to look up harvesters
        public ModuleOwner moduleOwner {
            get { return _moduleOwner.Get(this); }
        }

        public override bool isProducing {
            // False whenever no modules exist, even if the building's IsWorking flag is set.
            get { return moduleOwner.moduleCount > 0 && building.IsStateFlagSet(BuildingStateFlags.IsWorking); }
        }
        protected override int productionFactor {
            // At least 1, so a hub without modules still counts as one unit; with three modules it
            // is 3.
            get { return Mathf.Max(1, moduleOwner.moduleCount); }
        }

        private RecipeUser.ProductionUpdateDelegate _emptyProductionDelegate;


        public override void Awake()
        {
            base.Awake();

            _emptyProductionDelegate = EmptyProduction;
        }

        protected override void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            base.OnOwnerChanged(obj, oldOwner, newOwner);

            // stop all harvesters
            foreach(var module in moduleOwner.modules) {
                var harvester = module as Harvester;
                if(harvester == null) continue;
                harvester.StopWork();
            }
        }

        protected override bool CanStartProducing()
        {
            bool canStartProducing = base.CanStartProducing();

            // HACK: gotta turn off resource use for harvesters that have started work (so recipe can continue)
            bool startedWork = false;
            // Stops at the first harvester already working; startedWork keeps the IsWorking flag
            // on so that harvester can finish its cycle.
            foreach(var module in moduleOwner.modules) {
                var harvester = module as Harvester;
                if(harvester == null) continue;

                startedWork = harvester.isWorking;
                if(startedWork) break;
            }

            // Check if any harvester can produce (base.CanStartProducing only tells us requirements for newly started production)
            Harvester dummy;
            // A harvester with progress above zero may resume even when the base ingredient checks
            // fail, because its ingredients were already consumed.
            bool canStartWork = TryFindSuitableHarvester(out dummy) && (canStartProducing || dummy.currentProgress > 0);

            // The building flag is on while any harvester is working or one can start, even when
            // this method returns false.
            building.SetStateFlag(BuildingStateFlags.IsWorking, startedWork || canStartWork);
            return canStartWork;
        }

        bool TryFindSuitableHarvester(out Harvester harvester)
        {
            harvester = null;
            // find suitable farm (with resources left, not producing already, ...)
            foreach (var module in moduleOwner.modules)
            {
                // The out value is overwritten on every pass; callers read it only when the method
                // returns true.
                harvester = module != null ? module as Harvester : null;

                if (harvester && harvester.CanStartWork() && currentRecipe.IsSuitableModule(harvester))
                {
                    return true;
                }
            }

            return false;
        }

        protected override ProductionUpdateDelegate StartProducing()
        {
            Harvester farm;
            if (TryFindSuitableHarvester(out farm))
            {
                // Called before StartWork so ingredients are consumed only if the chosen harvester
                // starts from zero progress.
                InitializeWork(farm.currentProgress);
                farm.StartWork();

                // The recipe user ticks the harvester's Produce from here on, so progress accrues
                // on the harvester, not on the hub.
                return farm.productionDelegate;
            }

            Debug.LogError("Could not find a suitable harvester to start work");

            // The empty delegate reports completion on its first tick, ending the cycle at once.
            return _emptyProductionDelegate;
        }

        protected override float GetProgress()
        {
            if (moduleOwner.moduleCount <= 0)
            {
                return 0;
            }
            else
            {
                // Only the first module's progress is reported, even if another harvester is the
                // one working.
                return moduleOwner.modules[0].currentProgress;
            }
        }

        // set progress after harvester was started
        protected virtual void InitializeWork(float progress)
        {
            // Progress of exactly zero means a fresh cycle; a resumed harvester skips consumption.
            if (Mathf.Approximately(progress, 0))
            {
                // first harvester started -> consume the ingredients
                ConsumeIngredients(currentRecipe.ingredients);

                if (!productionIsDeliveredToHub)
                {
                    // and reserve resource slots
                    ReserveProductionResultSlots(currentRecipe.result);
                }
            }
        }

        public static ProductionStatus EmptyProduction(float time)
        {
            // Reports both flags set with zero work, so a caller finishes immediately without
            // progress.
            return new ProductionStatus(0, true, true);
        }

        protected virtual void UpdateModuleOwner()
        {
            if (currentRecipe && currentRecipe.requiredModules != null && currentRecipe.requiredModules.Length != 0)
            {
                // Only the first required module is used as the prefab for newly built modules.
                moduleOwner.modulePrefab = currentRecipe.requiredModules[0];
            }
        }

        protected override void NewRecipeWasSelected(Recipe oldRecipe)
        {
            base.NewRecipeWasSelected(oldRecipe);

            UpdateModuleOwner();

            if (rebuildHarvestersAccordingToRecipe && currentRecipe && currentRecipe.requiredModules != null && currentRecipe.requiredModules.Length > 0)
            {
                RebuildModules();
            }
        }

        void RebuildModules()
        {
            // Iterates a pooled copy because creating new modules adds to moduleOwner.modules
            // during the loop.
            var modules = ListPool<Module>.Get(moduleOwner.modules);
            var dirtyTiles = ListPool<int>.Get();

            foreach (var module in modules)
            {
                if (module.building.prefab != currentRecipe.requiredModules[0])
                {
                    int x, y;
                    Tile.GetCoordinates(module.building.tile, out x, out y);
                    var rotation = module.building.rotation;
                    // This local owner is the building's actor owner and shadows the moduleOwner
                    // property; the property is reached through this.moduleOwner below.
                    var moduleOwner = module.building.buildingOwner;

                    var oldBuilding = module.building;

                    // demolish old module
                    module.building.OnDemolish(moduleOwner);

                    // create new building
                    var newBuilding = Building.Create(currentRecipe.requiredModules[0], x, y, rotation, moduleOwner);
                    // Registers and initializes the new module with this hub's ModuleOwner and
                    // raises its onModuleBuilt event.
                    this.moduleOwner.OnBuildingCreatedInContext(newBuilding);

                    // get new building footprint and set visuals
                    dirtyTiles.Clear();
                    // The list is cleared above on each pass, so only the new building's footprint
                    // is flattened.
                    newBuilding.topology.GetAffectedTiles(dirtyTiles);

                    World.instance.visuals.SetFlat(dirtyTiles, true);

                    // manage undo
                    BuildModeUndo.instance.ReplaceEntry(oldBuilding, newBuilding);

                    // callbacks
                    Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(newBuilding, (receiver, builtBuilding) => receiver.OnBuilt(builtBuilding));
                }
            }
            ListPool<int>.Return(dirtyTiles);
            ListPool<Module>.Return(modules);
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            // The module prefab is not restored from the save, so it is derived again from the
            // loaded recipe.
            UpdateModuleOwner();
        }

        protected override void FinishProduction()
        {
            base.FinishProduction();

            // When results go to the hub, the hub's recipe result is delivered here; otherwise
            // each harvester with storage already put them there in Produce.
            if(!productionIsDeliveredToHub)
            {
                DeliverProductionResults(currentRecipe.result);
            }

        }
    }
}

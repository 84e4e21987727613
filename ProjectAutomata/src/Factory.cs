/*
 * Runs one recipe at a time as timed production inside the building itself. CanStartProducing
 * decides whether a cycle may begin, StartProducing consumes ingredients and reserves output space
 * for a fresh cycle and returns the cached ProduceRoutine delegate, and the caller then ticks that
 * delegate until it reports completion before calling FinishProduction to deliver the results.
 * Progress lives in currentProgress, which is saved with the game, while _isWorking marks a cycle
 * still being ticked. Changing the recipe or the owner stops production and discards any progress.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Factory : RecipeUser
    {
        public override bool isProducing
        {
            get { return building.IsStateFlagSet(BuildingStateFlags.IsWorking); }
            set { building.SetStateFlag(BuildingStateFlags.IsWorking, value); }
        }
        [Header("DEBUG")]
        [SavegameSerialized] public float currentProgress;
        /// <summary>
        /// True while ProduceRoutine has ticked a cycle that is not yet complete; it blocks
        /// CanStartProducing and is cleared by StopProducing.
        /// </summary>
        bool _isWorking;

        ProductionUpdateDelegate _productionUpdateDelegate;


        public override void Awake()
        {
            base.Awake();
            // The delegate is created once here, so StartProducing hands back the same instance
            // every time.
            _productionUpdateDelegate = ProduceRoutine;
        }

        protected override void NewRecipeWasSelected(Recipe oldRecipe)
        {
            StopProducing();

            base.NewRecipeWasSelected(oldRecipe);
        }

        protected override ProductionUpdateDelegate StartProducing()
        {
            isProducing = true;

            // HACK: sometimes, the GUI will call the startAction before our progress bar is set to 1 from the previous action... so check if it's following an unfinished action
            currentProgress = currentProgress >= 1 ? 0 : currentProgress;
            // Only a cycle starting from zero consumes ingredients and reserves result slots;
            // resuming partial progress, for example 0.4, must not consume them a second time.
            if (Mathf.Approximately(currentProgress, 0)) {
                // completely new action -> consume input resources
                ConsumeIngredients(currentRecipe.ingredients);
                // and reserve storage space for our results
                ReserveProductionResultSlots(currentRecipe.result);
            }

            LogAnalytics();

            return _productionUpdateDelegate;
        }

        void LogAnalytics()
        {
            var analyticsManager = AnalyticsManager.instance;
            if (analyticsManager == null)
            {
                return;
            }

            if (currentRecipe != null && currentRecipe == analyticsManager.carPrototypeRecipe)
            {
                analyticsManager.CarRecipeStarted(currentRecipe);
            }
        }

        /// <summary>
        /// Discards all progress: the next start is treated as a new cycle and consumes ingredients
        /// again.
        /// </summary>
        void StopProducing()
        {
            currentProgress = 0;
            isProducing = false;
            _isWorking = false;
        }

        protected override float GetProgress()
        {
            return currentProgress;
        }

        protected override bool CanStartProducing()
        {
            if (currentRecipe == null)
            {
                return false;
            }

            // subway stations can not produce but only (auto)trade
            if (!building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                return false;
            }

            // still working
            if (_isWorking)
            {
                return false;
            }

            // can continue production of a recipe in progress
            if (currentProgress > 0)
            {
                // A partly finished cycle already consumed its ingredients, so the storage checks
                // below are skipped.
                return true;
            }

            // need all ingredients to start a new production
            if (!StorageHelper.ContainsAll(productStorage, currentRecipe.ingredients, true))
            {
                return false;
            }

            // storage must have enough space to fit a new result
            if (!StorageHelper.CanReserveAll(productStorage, currentRecipe.result, StorageReservationType.PUT))
            {
                return false;
            }

            return true;
        }

        private ProductionStatus ProduceRoutine(float timeDelta)
        {
            var status = new ProductionStatus(0, false, false);

            // services only (e.g. stations) can not produce
            if (building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                // Progress per tick is speed divided by the recipe's realTime, times the elapsed
                // time; with speed 1, realTime 10 and timeDelta 0.5 this adds 0.05, so 0.97 clamps
                // to 1 and completes.
                float productionDelta = (GetFinalProductionSpeed(ProductionSpeedModifierType.ALL) / currentRecipe.realTime) * timeDelta;
                currentProgress = Mathf.Clamp01(currentProgress + productionDelta);

                status.workAmount = 1;
                status.complete = currentProgress >= 1;
            }

            // A building without CanWork leaves status.complete false, so it stays marked as
            // working with no progress.
            _isWorking = !status.complete;

            return status;
        }

        protected override void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            base.OnOwnerChanged(obj, oldOwner, newOwner);

            StopProducing();
        }

        protected override void FinishProduction()
        {
            base.FinishProduction();

            DeliverProductionResults(currentRecipe.result);

            // Reset after delivery so the next StartProducing sees zero and begins a new cycle.
            currentProgress = 0;
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            // A saved value outside 0 to 1, such as 1.3, differs from its clamped value and is
            // reset to 0.
            if (!Mathf.Approximately(currentProgress, Mathf.Clamp01(currentProgress)))
            {
                Debug.LogErrorFormat("Factory '{0}' owned by '{1}' had invalid progress value on load: {2}. Resetting to 0.", buildingName, building.buildingOwner.actorName, currentProgress);
                currentProgress = 0;
            }
        }
    }
}

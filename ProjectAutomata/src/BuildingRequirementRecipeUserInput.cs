/*
 * A delayed check that the recipe user isn't starved of ingredients. It passes when there is no
 * recipe, when the building is user-disabled, when the working state flags are set, when storage
 * holds every ingredient or when each module has progress; otherwise it fails once the daysDelay
 * grace period runs out.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingRequirementRecipeUserInput : BuildingRequirementDelayed {
        private RecipeUser _recipeUser;
        private ModuleOwner _moduleOwner;

        protected override void Awake() {
            base.Awake();
            _recipeUser = GetComponent<RecipeUser>();
            _moduleOwner = GetComponent<ModuleOwner>();
        }

        protected override bool IsRequirementMetDelayed() {
            if (!_recipeUser.currentRecipe) {
                return true;
            }

            if (!_recipeUser.building.IsStateFlagSet(BuildingStateFlags.UserEnabled)) {
                return true;
            }

            if (_recipeUser.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking)) {
                return true;
            }

            if (StorageHelper.ContainsAll(_recipeUser.storage, _recipeUser.currentRecipe.ingredients, true)) {
                return true;
            }

            if (_moduleOwner && AllModulesAreWorking()) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for an owner with no modules; any module at zero progress or below makes it false.
        /// </summary>
        private bool AllModulesAreWorking() {
            foreach (var mod in _moduleOwner.modules) {
                if (mod.currentProgress <= 0f) {
                    return false;
                }
            }

            return true;
        }
    }
}

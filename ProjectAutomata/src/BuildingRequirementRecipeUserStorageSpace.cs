/*
 * Met when there is no current recipe, or when storage has room for every result product of the
 * recipe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingRequirementRecipeUserStorageSpace : BuildingRequirement {
        private RecipeUser _recipeUser;
        private IProductStorage _storage;
        private List<ProductDefinition> _products = new List<ProductDefinition>();

        protected override void Awake() {
            base.Awake();
            _recipeUser = GetComponent<RecipeUser>();
            _storage = GetComponent<IProductStorage>();
        }

        public override bool IsRequirementMet() {
            var recipe = _recipeUser.currentRecipe;

            if (!recipe) {
                return true;
            }

            // We need at least enough space to hold the recipe result.
            foreach (var product in recipe.result) {
                // E.g. a result of 2 units with free space 1 fails; each product is checked on its
                // own, not as a sum.
                if (_storage.FreeSpace(product.definition, true, true, null) < product.amount) {
                    return false;
                }
            }

            return true;
        }
    }
}

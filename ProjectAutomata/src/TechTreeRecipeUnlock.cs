/*
 * Defines a tech tree unlock asset that grants a set of recipes to a TechTreeAgent, plus editor
 * context-menu helpers that derive its teaser flag and required unlocks from game data.
 * OnGameDataLoaded copies the unlock's tier onto each of its recipes, so the recipes carry the
 * tier of the unlock that grants them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Recipe Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Recipe Unlock")]
    public class TechTreeRecipeUnlock : TechTreeUnlock
    {
        [GameDataObjectProperty(typeof(Recipe))]
        public Recipe[] recipes;

        public override void Unlock(TechTreeAgent unlocker)
        {
            // Null entries are passed on to UnlockRecipe, which logs and skips them.
            foreach (var r in recipes)
                unlocker.UnlockRecipe(r);
        }

        public override void OnGameDataLoaded()
        {
            base.OnGameDataLoaded();
            foreach (var r in recipes)
                r.tier = tier;
        }

        /// <summary>
        /// An unlock is a teaser if it is marked so, or if any included or required unlock,
        /// followed recursively, is one.
        /// </summary>
        private bool DetectTeaser(TechTreeUnlock unlock)
        {
            return unlock.isTeaser || ContainsTeaserUnlocks(unlock.includedUnlocks) || ContainsTeaserUnlocks(unlock.requiredUnlocks);
        }

        private bool ContainsTeaserUnlocks(IList<TechTreeUnlock> unlocks)
        {
            for (int i = 0; i < unlocks.Count; ++i)
            {
                var include = unlocks[i];
                if (DetectTeaser(include))
                    return true;
            }

            return false;
        }

        [ContextMenu("Detect Teaser")]
        public void DetectTeaser()
        {
            isTeaser = DetectTeaser(this);
        }
        
        [ContextMenu("Update Required Unlocks")]
        public void UpdateRequiredUnlocks()
        {
            var potentialRequiredUnlocks = new List<TechTreeUnlock>();
            foreach (var recipe in recipes)
            {
                // For each ingredient, the first recipe whose results include that product
                // definition counts as its source, and the first recipe unlock listing that recipe
                // becomes a requirement; ingredients with no such recipe or unlock are skipped.
                foreach (Product ingredient in recipe.ingredients)
                {
                    var ingredientRecipe = GameData.editorInstance.GetAssetsRO(typeof(Recipe)).Cast<Recipe>().
                        FirstOrDefault(r => r.result.Any(p => p.definition == ingredient.definition));

                    if (ingredientRecipe == null)
                        continue;

                    var requiredUnlock = GameData.editorInstance.GetAssetsRO(typeof(TechTreeRecipeUnlock)).
                        Cast<TechTreeRecipeUnlock>().FirstOrDefault(u => u.recipes.Contains(ingredientRecipe));

                    if (requiredUnlock == null)
                        continue;

                    potentialRequiredUnlocks.Add(requiredUnlock);
                }
            }

            // Sorted by name without regard to case; duplicates are kept, so an unlock that
            // supplies two ingredients is added twice, and the result replaces the old
            // requiredUnlocks.
            potentialRequiredUnlocks.Sort((x, y) => string.Compare(x.name, y.name, StringComparison.OrdinalIgnoreCase));
            requiredUnlocks = potentialRequiredUnlocks.ToArray();
        }
    }
}

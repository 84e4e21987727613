/*
 * Keeps a list of a building's available recipes for the UI and changes the building's recipe.
 * Update refreshes the current recipe and rebuilds the entries each frame, with unlocked recipes
 * first and then ordered by title. SetRecipe applies the choice at once, or opens a popup when the
 * building's storage holds anything; confirming the popup calls SetRecipeFromPopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class UIRecipeListBinding : MonoBehaviour
    {
        [Header("Config")]
        public GameObject setRecipePopup;

        [Header("Set by ui")]
        public Building building;

        [Header("UI bindings")]
        public RecipeListEntry[] recipes;
        public RecipeUIViewHelper recipeViewHelper;
        public Recipe currentBuildingRecipe;

        Recipe selectedRecipe;

        [System.Serializable]
        public class RecipeListEntry
        {
            public Recipe recipe;
            public bool isUnlocked;
            public bool isCurrentRecipe;
        }

        /// <summary>
        /// Fills the list before the first frame so the view shows the current recipe right away.
        /// </summary>
        public void Start()
        {
            Update();
            SetCurrentRecipeToView();
        }

        public void Update()
        {
            if ((object)building != null && !building) return;
            var recipeUser = building.GetComponent<RecipeUser>();

            if (!recipeUser) return;

            currentBuildingRecipe = recipeUser.currentRecipe;

            // Entries are reallocated only when the number of available recipes changes; otherwise
            // the same objects are overwritten.
            if (recipes == null || recipes.Length != recipeUser.availableRecipes.Length)
            {
                recipes = new RecipeListEntry[recipeUser.availableRecipes.Length];
                for (int i = 0; i < recipes.Length; i++)
                {
                    recipes[i] = new RecipeListEntry();
                }
            }

            // The recipes are copied into a pooled list so sorting does not reorder the
            // component's own array.
            List<Recipe> sortedRecipes = ListPool<Recipe>.Get();

            foreach (var recipe in recipeUser.availableRecipes)
            {
                sortedRecipes.Add(recipe);
            }

            // Unlocked recipes come before locked ones, and within each group titles compare
            // case-insensitively, so Bread sorts before cheese.
            sortedRecipes.Sort((recipe, otherRecipe) => {
                bool isUnlocked = Player.activeActor.techTree.IsRecipeUnlocked(recipe);
                bool isOtherUnlocked = Player.activeActor.techTree.IsRecipeUnlocked(otherRecipe);
                if ( isUnlocked && !isOtherUnlocked )
                {
                    return -1;
                }
                if ( !isUnlocked && isOtherUnlocked)
                {
                    return 1;
                }
                return string.Compare(recipe.Title, otherRecipe.Title, StringComparison.OrdinalIgnoreCase);
            });

            for (int i = 0; i < recipes.Length; i++)
            {
                var recipe = sortedRecipes[i];
                var unlocked = Player.activeActor.techTree.IsRecipeUnlocked(recipe);
                recipes[i].recipe = recipe;
                recipes[i].isUnlocked = unlocked;
                recipes[i].isCurrentRecipe = recipe == currentBuildingRecipe;
            }

            ListPool<Recipe>.Return(sortedRecipes);
        }

        public void SetRecipe(Recipe recipe)
        {
            // Stored until applied, because the popup confirmation needs it later.
            selectedRecipe = recipe;

            // Occupied storage slots make the change wait for the popup, while an empty store
            // switches immediately.
            if (building.storage.occupiedSlots > 0)
            {
                setRecipePopup.SetActive(true);
            }
            else
            {
                SetRecipeFromPopup();
            }
        }

        public void SetRecipeFromPopup()
        {
            // Writes the stored choice to the building, then hides the popup and updates the
            // recipe view.
            building.GetComponent<RecipeUser>().currentRecipe = selectedRecipe;
            currentBuildingRecipe = selectedRecipe;
            setRecipePopup.SetActive(false);
            SetCurrentRecipeToView();
        }

        public void SetCurrentRecipeToView()
        {
          // This shows currentBuildingRecipe, which is refreshed in Update and set directly when
          // a recipe is applied from SetRecipeFromPopup.
          recipeViewHelper.recipe = currentBuildingRecipe;
        }
    }
}

/*
 * Exposes a recipe's first three ingredients and first three results as flat fields for UI
 * binding, along with storage counts from the building. Each frame it works out the production
 * time: the recipe's days divided by the building's recipe user speed. It copies the recipe fields
 * only when the recipe or that time changed. Storage counts are re-read every frame from the
 * building's product storage, using the presence flags set by the last copy. Entries beyond the
 * third are not shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
    public class RecipeUIViewHelper : MonoBehaviour {
        /// <summary>
        /// Resolved against building through the recipeUser property.
        /// </summary>
        private LazyComponentRef<RecipeUser> _recipeUser;

        [Header("Config")]
        public Recipe recipe;
        public Building building;

        [Header("UI Binding Fields")]
        public ProductDefinition ingredient1;
        public ProductDefinition ingredient2;
        public ProductDefinition ingredient3;
        public SVGImporter.SVGAsset ingredient1Image;
        public SVGImporter.SVGAsset ingredient2Image;
        public SVGImporter.SVGAsset ingredient3Image;
        public string ingredient1Name;
        public string ingredient2Name;
        public string ingredient3Name;
        public int ingredient1Amt;
        public int ingredient2Amt;
        public int ingredient3Amt;
        public int ingredient1InStorage;
        public int ingredient2InStorage;
        public int ingredient3InStorage;
        public bool hasIngredient1;
        public bool hasIngredient2;
        public bool hasIngredient3;
        public bool hasProductStorage;
        public string ingredient1Tooltip;
        public string ingredient2Tooltip;
        public string ingredient3Tooltip;
        public SVGImporter.SVGAsset result1Image;
        public int result1InStorageAmt;
        public string result1Name;
        public int result1Amt;
        public SVGImporter.SVGAsset result2Image;
        public int result2InStorageAmt;
        public string result2Name;
        public int result2Amt;
        public SVGImporter.SVGAsset result3Image;
        public int result3InStorageAmt;
        public string result3Name;
        public int result3Amt;
        /// <summary>
        /// Results default to -1 when absent, so both flags are false then; amount 2 sets only the
        /// first flag and 3 sets both.
        /// </summary>
        public bool result1AmtIs2OrMore => result1Amt > 1;
        public bool result1AmtIs3OrMore => result1Amt > 2;

        public bool result2AmtIs2OrMore => result2Amt > 1;
        public bool result2AmtIs3OrMore => result2Amt > 2;

        public bool result3AmtIs2OrMore => result3Amt > 1;
        public bool result3AmtIs3OrMore => result3Amt > 2;

        /// <summary>
        /// Ingredients default to 0 when absent, so these flags are also false then.
        /// </summary>
        public bool ingredient1AmtIs2OrMore => ingredient1Amt > 1;
        public bool ingredient1AmtIs3OrMore => ingredient1Amt > 2;

        public bool ingredient2AmtIs2OrMore => ingredient2Amt > 1;
        public bool ingredient2AmtIs3OrMore => ingredient2Amt > 2;

        public bool ingredient3AmtIs2OrMore => ingredient3Amt > 1;
        public bool ingredient3AmtIs3OrMore => ingredient3Amt > 2;
        public bool hasResult1;
        public bool hasResult2;
        public bool hasResult3;
        public ProductDefinition result1;
        public ProductDefinition result2;
        public ProductDefinition result3;
        public SVGImporter.SVGAsset recipeImage;
        public string recipeName;
        public float recipeDays;
        /// <summary>
        /// Up to two decimals without trailing zeros: 2.5 gives "2.5", 3 gives "3", 1.234 gives
        /// "1.23".
        /// </summary>
        public string recipeDaysString => recipeDays.ToString("0.##");

        /// <summary>
        /// Null when no building is assigned.
        /// </summary>
        private RecipeUser recipeUser => building?_recipeUser.Get(building):null;

        public void OpenRecipeBook(ProductDefinition ingredient)
        {
            RecipeBookUI.instance.SelectProduct(ingredient);
        }

        private float _oldProductionTime;
        private Recipe _oldRecipe;

        public void Update()
        {
            // Non-null by reference but equal to null means the assigned building was destroyed;
            // updating stops then. With no building assigned, the update continues without
            // storage.
            if(!ReferenceEquals(building, null) && building == null) {
                return;
            }
            // No recipe gives infinite time, and no recipe user divides by 1. Example: 4 game days
            // at speed 2 gives 2 days.
            float productionTime = recipe?.gameDays ?? float.PositiveInfinity;
            productionTime /= recipeUser?.GetFinalProductionSpeed(ProductionSpeedModifierType.ALL) ?? 1F;

            // The old values are stored before the refresh, so the next frame compares against
            // this one; Mathf.Approximately keeps tiny float drift from forcing a refresh.
            var recipeDirty = recipe != _oldRecipe;
            var timeDirty = !Mathf.Approximately(productionTime, _oldProductionTime);
            _oldRecipe = recipe;
            _oldProductionTime = productionTime;
            // When the recipe becomes null, the fields keep the last recipe's values.
            if (recipe && (recipeDirty || timeDirty)) {
                UpdateRecipeUi(productionTime);
            }

            if (recipe) {
                // Without a building or storage, hasProductStorage turns false and the counts keep
                // their last values.
                var storage = building?.GetComponent<IProductStorage>();
                hasProductStorage = storage != null;
                if (hasProductStorage) {
                    // A recipe change runs UpdateRecipeUi earlier in the same frame, so these
                    // flags match the current entry counts and the indices stay in range.
                    ingredient1InStorage = hasIngredient1 ? storage.Count(recipe.ingredients.entries[0].definition) : 0;
                    ingredient2InStorage = hasIngredient2 ? storage.Count(recipe.ingredients.entries[1].definition) : 0;
                    ingredient3InStorage = hasIngredient3 ? storage.Count(recipe.ingredients.entries[2].definition) : 0;

                    result1InStorageAmt = hasResult1 ? storage.Count(recipe.result.entries[0].definition) : 0;
                    result2InStorageAmt = hasResult2 ? storage.Count(recipe.result.entries[1].definition) : 0;
                    result3InStorageAmt = hasResult3 ? storage.Count(recipe.result.entries[2].definition) : 0;
                }
            }
        }

        private void UpdateRecipeUi(float productionTime)
        {
            // Example: 2 ingredient entries set the first two flags and clear the third.
            hasIngredient1 = recipe.ingredients.entries.Count > 0;
            hasIngredient2 = recipe.ingredients.entries.Count > 1;
            hasIngredient3 = recipe.ingredients.entries.Count > 2;

            ingredient1 = hasIngredient1 ? recipe.ingredients.entries[0].definition : null;
            ingredient2 = hasIngredient2 ? recipe.ingredients.entries[1].definition : null;
            ingredient3 = hasIngredient3 ? recipe.ingredients.entries[2].definition : null;

            hasResult1 = recipe.result.entries.Count > 0;
            hasResult2 = recipe.result.entries.Count > 1;
            hasResult3 = recipe.result.entries.Count > 2;

            ingredient1Image = hasIngredient1 ? recipe.ingredients.entries[0].definition.svgIcon : null;
            ingredient2Image = hasIngredient2 ? recipe.ingredients.entries[1].definition.svgIcon : null;
            ingredient3Image = hasIngredient3 ? recipe.ingredients.entries[2].definition.svgIcon : null;


            ingredient1Amt = hasIngredient1 ? recipe.ingredients.entries[0].amount : 0;
            ingredient2Amt = hasIngredient2 ? recipe.ingredients.entries[1].amount : 0;
            ingredient3Amt = hasIngredient3 ? recipe.ingredients.entries[2].amount : 0;

            // Results use -1 for absent while ingredients use 0.
            result1Amt = hasResult1 ? recipe.result.entries[0].amount : -1;
            result2Amt = hasResult2 ? recipe.result.entries[1].amount : -1;
            result3Amt = hasResult3 ? recipe.result.entries[2].amount : -1;

            result1Image = hasResult1 ? recipe.result.entries[0].definition.svgIcon : null;
            result1Name = hasResult1 ? recipe.result.entries[0].definition.productName : "";
            result2Image = hasResult2 ? recipe.result.entries[1].definition.svgIcon : null;
            result2Name = hasResult2 ? recipe.result.entries[1].definition.productName : "";
            result3Image = hasResult3 ? recipe.result.entries[2].definition.svgIcon : null;
            result3Name = hasResult3 ? recipe.result.entries[2].definition.productName : "";

            result1 = hasResult1 ? recipe.result.entries[0].definition : null;
            result2 = hasResult2 ? recipe.result.entries[1].definition : null;
            result3 = hasResult3 ? recipe.result.entries[2].definition : null;

            ingredient1Name = hasIngredient1 ? recipe.ingredients.entries[0].definition.productName : "";
            ingredient2Name = hasIngredient2 ? recipe.ingredients.entries[1].definition.productName : "";
            ingredient3Name = hasIngredient3 ? recipe.ingredients.entries[2].definition.productName : "";

            recipeImage = recipe.SvgIcon;
            // Upper-cased with the current culture.
            recipeName = recipe.Title.ToUpper();
            // The adjusted time, not the recipe's raw game days.
            recipeDays = productionTime;
        }
    }
}

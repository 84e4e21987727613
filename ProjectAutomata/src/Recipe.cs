/*
 * Defines a production recipe: ingredient and result product lists, a duration in game days and
 * optional required modules. The duration comes from a serialized value or, after game data loads,
 * from gameDaysFormula. A rounded easy-chains variant is cached beside it, and the gameDays
 * property picks one of the two by the current difficulty setting. An editor context menu walks
 * ingredients back through their producing recipes to report cycles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Recipe", menuName = "Rise of Industry/Recipe")]
    [SavegameGameDataObject(gameDataType = "recipes")]
    [GameDataLoadedListener(1)]
    public class Recipe : ScriptableObject, IGameDataLoadedListener
    {
        /// <summary>
        /// Equals the value given to GameDataLoadedListener above.
        /// </summary>
        public const int INIT_EXECUTION_ORDER = 1;

        public const int EASY_CHAINS_DAYS = 15;
        /// <summary>
        /// Holds -1 until OnGameDataLoaded or the gameDays setter fills it.
        /// </summary>
        private float _gameDaysEasyChains = -1f;

        public string Title;
        public SVGImporter.SVGAsset SvgIcon;

        public ProductList ingredients;
        public ProductList result;

        public bool excludeInRecipeGraph;

        [SerializeField, FormerlySerializedAs("gameDays")] private float _gameDays;
        
        [GameDataObjectProperty(typeof(Formula))]
        public Formula gameDaysFormula;

        [GameDataObjectProperty(typeof(Building))]
        public Building[] requiredModules;

        [FormerlySerializedAs("waterResources")]
        public bool usedByWaterResourceHarvester;

        /// <summary>
        /// Reads entries[0], so it throws if the list is empty; the same holds for firstResult.
        /// </summary>
        public ProductDefinition firstIngredient => ingredients.entries[0].definition;
        
        public ProductDefinition firstResult => result.entries[0].definition;

        public float gameDays
        {
            get => ManagerBehaviour<GameParametersManager>.instance.difficulty.easyChains ? _gameDaysEasyChains : _gameDays;
            set {
                _gameDays = value;
                _gameDaysEasyChains = GetEasyChainsGameDays(_gameDays);
            }
        }

        /// <summary>
        /// Always the unrounded duration, whatever the easy-chains setting.
        /// </summary>
        public float gameDaysForPriceCalculation => _gameDays;

        /// <summary>
        /// Rounds to the nearest multiple of 15 days, with a floor of 15. For example, 22 gives
        /// round(1.47)=1, so 15; 23 gives round(1.53)=2, so 30; 5 gives 0, which is raised to 15.
        /// </summary>
        public static float GetEasyChainsGameDays(float gameDays)
        {
            return Mathf.Max(Mathf.RoundToInt(gameDays / EASY_CHAINS_DAYS) * EASY_CHAINS_DAYS, EASY_CHAINS_DAYS); 
        }

        /// <summary>
        /// Converts the duration to seconds using the time manager's day length, so it follows the
        /// easy-chains choice.
        /// </summary>
        public float realTime => gameDays * ManagerBehaviour<TimeManager>.instance.secondsPerDay;

        public int tier { get; set; }

        /// <summary>
        /// An empty array accepts any module; otherwise only the first entry is compared against
        /// the module building's prefab.
        /// </summary>
        public bool IsSuitableModule(Module module)
        {
            return requiredModules.Length == 0 || requiredModules[0] == module.building.prefab;
        }

        public void OnGameDataLoaded()
        {
            // A formula, when set, replaces the serialized duration before the easy-chains copy is
            // derived, so that copy matches the final value.
            if (gameDaysFormula)
            {
                RecipeTimeFormulaArguments args = new RecipeTimeFormulaArguments(this);
                _gameDays = (float) gameDaysFormula.Evaluate(args);
            }

            // Easy chains
            _gameDaysEasyChains = GetEasyChainsGameDays(_gameDays);
        }

        [ContextMenu("Detect Ingredients Cycle")]
        private void DetectIngredientsCycle()
        {
            DetectIngredientsCycle(this, this, new Dictionary<ProductDefinition, Recipe>());
        }

        /// <summary>
        /// Searches depth-first. Each ingredient is recorded with the recipe that uses it, and then
        /// the recipe producing it is searched; meeting an already recorded product reports a
        /// cycle. Both error cases return from the current level only, so earlier levels continue
        /// with their remaining ingredients.
        /// </summary>
        private void DetectIngredientsCycle(Recipe originalRecipe, Recipe recipe, Dictionary<ProductDefinition, Recipe> ingredients)
        {
            foreach (Product product in recipe.ingredients)
            {
                ProductDefinition p = product.definition;
                if (ingredients.ContainsKey(p))
                {
                    Debug.LogError($"Detected ingredients cycle in {originalRecipe.name}.\n{p.name} used in {ingredients[p].name} and in {recipe.name} recipes.");
                    return;
                }

                ingredients[p] = recipe;
                Recipe recipeForP = FindRecipe(p);
                if (recipeForP == null)
                {
                    Debug.LogError($"No recipe for product {p.name}.");
                    return;
                }

                DetectIngredientsCycle(originalRecipe, recipeForP, ingredients);
                // NOTE: At branching in the tree, ingredients that are needed by multiple ingredients were flagged and the code stops.
                //       Including them into the to-be-searched dictionary and only removing them after searching the subtree is the solution to that.
                ingredients.Remove(p);
            }
        }

        /// <summary>
        /// Returns the first editor-side recipe that lists the product among its results, or null
        /// if none does.
        /// </summary>
        private Recipe FindRecipe(ProductDefinition product)
        {
            foreach (Recipe recipe in GameData.editorInstance.GetAssetsRO(typeof(Recipe)))
            {
                foreach (Product r in recipe.result)
                    if (r.definition == product)
                        return recipe;
            }
            return null;
        }
    }
}

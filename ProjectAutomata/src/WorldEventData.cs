/*
 * Serializable data for world event effects and for the filters that choose which products,
 * buildings, recipes, networks and vehicles an effect applies to. WorldEventDataDifficulty pairs a
 * duration range with a list of effects and can deep-copy itself. WorldEventProductFilter is the
 * only filter here with matching logic: FilterProduct tests a single product, and Overlaps tests
 * whether two filters can select a common product. The other filter classes only carry authored
 * fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [Serializable]
    public class WorldEventDataDifficulty {
        /// <summary>
        /// Both bounds start at 30, so an unedited entry has a fixed duration.
        /// </summary>
        public int durationMin = 30, durationMax = 30;

        public List<WorldEventEffectData> effects;
        
        /// <summary>
        /// Each effect is copied through a JsonUtility round trip, so the clone holds new effect
        /// instances, and editing them leaves the original's list untouched. The effects list must
        /// be non-null, because it is enumerated directly.
        /// </summary>
        public WorldEventDataDifficulty Clone() {
            WorldEventDataDifficulty duplicate = new WorldEventDataDifficulty();
            duplicate.effects = new List<WorldEventEffectData>();

            foreach (var effectData in effects) {
                duplicate.effects.Add(JsonUtility.FromJson<WorldEventEffectData>(JsonUtility.ToJson(effectData)));
            }

            duplicate.durationMin = durationMin;
            duplicate.durationMax = durationMax;
            return duplicate;
        }
    }

    [Serializable]
    public class WorldEventEffectData {
        public WorldEventEffectType type;
        public WorldEventEffectApplyOption whenToApply;
        public bool isCritical;
        public int modifier;
        public int moneyAmount;
        public WorldEventEffectWhereFilter whereFilter;
        public WorldEventProductFilter productFilter;
        public WorldEventBuildingFilter buildingFilter;
        public WorldEventRecipeFilter recipeFilter;
        public WorldEventNetworkFilter networkFilter;
        public WorldEventVehicleFilter vehicleFilter;
        public int range;
    }
    
    [Serializable]
    public class WorldEventEffectFilter {
    }

    [Serializable]
    public class WorldEventEffectFilterWithAmount : WorldEventEffectFilter {
        public WorldEventEffectFilterAmount amount; 
    }

    [Serializable]
    public class WorldEventProductFilter : WorldEventEffectFilterWithAmount {
        public bool fromAll = false;
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition[] fromProducts;
        [GameDataObjectProperty(typeof(ProductTag))]
        public ProductTag[] fromTags;
        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        public DataCategory[] categoryRestrictions;
        [GameDataObjectProperty(typeof(Building))]
        public Building[] producers;

        /// <summary>
        /// The checks run in this order and stop at the first hit: a null product is rejected, then
        /// fromAll, an exact product match, a shared tag, a matching category, and finally any
        /// listed producer building with a recipe whose results include the product. Example: a
        /// filter that lists only a producer whose recipes yield Planks accepts Planks in the last
        /// loop.
        /// </summary>
        public bool FilterProduct(ProductDefinition definition) {
            if (definition == null) return false;
            
            if (fromAll) return true;
            foreach (ProductDefinition product in fromProducts) {
                if (product == definition)
                    return true;
            }
            if (definition.HasAnyTag(fromTags)) return true;
            if (definition.category.IsInAnyCategory(categoryRestrictions)) return true;

            if (producers != null) {
                foreach (Building recipeUserUser in producers) {
                    RecipeUser recipeUser = recipeUserUser.recipeUser;
                    // Producer buildings without a recipe user are skipped.
                    if (recipeUser != null) {
                        foreach (Recipe definitionAvailableRecipe in recipeUser.availableRecipes) {
                            foreach (Product product in definitionAvailableRecipe.result) {
                                if (definition == product.definition) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
                
            return false;
        }

        /// <summary>
        /// Returns true as soon as one shared criterion is found. Only this filter's products are
        /// tested against the other filter's products, tags and categories, not the reverse, so
        /// swapping the arguments can change the result.
        /// </summary>
        public bool Overlaps(WorldEventProductFilter other) {
            if (fromAll || other.fromAll) return true;
            foreach (var product in fromProducts) {
                if (Utils.ArrayContains(other.fromProducts, product) 
                    || product.HasAnyTag(other.fromTags) 
                    || product.category.IsInAnyCategory(other.categoryRestrictions)) {
                    return true;
                }
            }

            foreach (var tag in fromTags) {
                if (Utils.ArrayContains(other.fromTags, tag))
                    return true;
            }

            foreach (var category in categoryRestrictions) {
                if (Utils.ArrayContains(other.categoryRestrictions, category)) {
                    return true;
                }
            }

            // Two filters also overlap when they name a common producer building, even though that
            // building's recipes are not inspected here.
            foreach (var producer in producers) {
                if (Utils.ArrayContains(other.producers, producer)) {
                    return true;
                }
            }
            return false;
        }
    }

    [Serializable]
    public class WorldEventBuildingFilter : WorldEventEffectFilterWithAmount {
        public bool fromAll = false;
        [GameDataObjectProperty(typeof(Building))]
        public Building[] fromBuildings;
        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag[] fromTags;
        [GameDataObjectProperty(typeof(Building))]
        public Building[] exceptBuildings;
    }
    
    [Serializable]
    public class WorldEventRecipeFilter : WorldEventEffectFilterWithAmount {
        public bool fromAll = false;
        [GameDataObjectProperty(typeof(Recipe))]
        public Recipe[] fromRecipes;
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition[] resultProducts;
        [GameDataObjectProperty(typeof(ProductTag))]
        public ProductTag[] resultProductsTags;
    }
    
    [Serializable]
    public class WorldEventNetworkFilter : WorldEventEffectFilter {
        /// <summary>
        /// Network name; a new filter uses "Road" until it is changed.
        /// </summary>
        public string network = "Road";
    }

    [Serializable]
    public class WorldEventVehicleFilter: WorldEventEffectFilterWithAmount {
        public bool fromAll;
        [GameDataObjectProperty]
        public Vehicle[] fromVehicles;
    }
}

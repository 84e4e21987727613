/*
 * Builds randomised DeliveryContract offers for a settlement from a ScriptableObject
 * configuration. GenerateNewContract uses the product it is given; otherwise it picks one through
 * a weighted category draw over the cached list of eligible recipes. It then draws a duration and
 * a price multiplier and derives the amount, reward and penalty from the product's first recipe
 * and its market price. The recipe list is rebuilt at most once every productCacheUpdateTime
 * seconds of unscaled time, unless a caller forces a rebuild, as CanGenerateContract does. The
 * duration, multiplier and category draws use the world's deterministic random source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace ProjectAutomata
{
    using Campaign;

    [CreateAssetMenu(fileName = "Contract Generator", menuName = "Rise of Industry/Contract Generator")]
    public class ContractGenerator : ScriptableObject
    {
        /// <summary>
        /// Weights are relative and need not add up to 1; only categories that currently have
        /// available products take part in the draw.
        /// </summary>
        [Serializable]
        public class CategoryChance
        {
            [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
            public DataCategory category;
            
            [Range(0, 1)]
            public float probability;
        }

        /// <summary>
        /// Days; RandomValue treats min as inclusive and max as exclusive, so the default yields 90
        /// to 179.
        /// </summary>
        public RangedInt durationRange = new RangedInt(90, 180);
        /// <summary>
        /// Multiplier on the market price, further scaled by the difficulty's price setting.
        /// </summary>
        public RangedFloat priceChangeRange = new RangedFloat(1.5f, 3);
        /// <summary>
        /// Number of players, the active player and AI players together, that must have a recipe
        /// unlocked when AI players exist.
        /// </summary>
        public int requiredUnlocks;
        /// <summary>
        /// Format string that receives {0} the amount, {1} the product name and {2} the settlement
        /// name.
        /// </summary>
        public string nameTemplate;
        /// <summary>
        /// Fraction of the reward charged as the penalty; 0.5 makes the penalty half the reward.
        /// </summary>
        [Range(0, 1)] public float penaltyPercentage = 0.5f;
        [Tooltip("Chance for each category that contract product will be generated from it")]
        public CategoryChance[] categoryChances;

        /// <summary>
        /// Multiplies the computed amount; the default range 1 to 1 leaves the amount unchanged.
        /// </summary>
        public RangedFloat contractDifficulty = new RangedFloat(1, 1);
        
        public float productCacheUpdateTime = 10f;

        /// <summary>
        /// Kept on the asset and shared across calls; OnEnable empties it.
        /// </summary>
        private List<Recipe> recipeCache = new List<Recipe>();
        private float nextRecipeCacheUpdate;

        public DeliveryContract GenerateNewContract(Settlement settlement, OfferContractOptions options, ProductDefinition productDefinition = null)
        {
            // A product passed in by the caller counts as one unit per recipe run; a generated
            // product carries its own output amount.
            var productAmount = 1;
            if (!productDefinition)
            {
                Product product = GenerateProduct(options);
                if (product != null)
                {
                    productAmount = product.amount;
                    productDefinition = product.definition;
                }
            }
            
            // Reached when no product was given and none could be generated.
            if (!productDefinition)
            {
                Debug.LogWarning("Could not generate contract at this time!");
                return null;
            }

            // The product needs at least one recipe, since First() throws on an empty sequence.
            Recipe recipe = RecipeDatabase.instance.GetRecipes(productDefinition).First();
            int duration = RandomValue(durationRange);
            float priceChange = RandomValue(priceChangeRange) * (1 + ManagerBehaviour<GameParametersManager>.instance.difficulty.prices);

            // Example: 120 days, a recipe taking 10 game days, 2 units per run and difficulty 1
            // give floor(120 / 10 * 2 * 1) = 24 units.
            int amount = Mathf.FloorToInt(duration / recipe.gameDays * productAmount * RandomValue(contractDifficulty));
            // Example: final price 5, multiplier 2 and 24 units give 240; the cast to ulong drops
            // any fraction.
            ulong basePrice = (ulong)(ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(productDefinition) * priceChange * amount);

            ContractResult contractReward = new ContractResult(basePrice, 1);
            // Both amounts are positive; the sign (1 for the reward, -1 for the penalty) marks the
            // direction.
            ContractResult contractPenalty = new ContractResult((ulong)(basePrice * penaltyPercentage), -1);

            string contractName = string.Format(nameTemplate, amount, productDefinition.productName, settlement.settlementName);
            
            DeliveryContract newContract =
                new DeliveryContract(settlement, duration, priceChange, amount,
                    settlement.buildings.contractTarget, productDefinition, contractReward,
                    contractPenalty, contractName);

            return newContract;
        }

        public bool CanGenerateContract(OfferContractOptions options)
        {
            // Forces a rebuild, so the answer reflects current unlocks and the cache that
            // GenerateProduct reads next is fresh.
            return GetAvailableRecipes(options, true).Count > 0;
        }

        private Product GenerateProduct(OfferContractOptions options)
        {
            var availableRecipes = GetAvailableRecipes(options);
            if (availableRecipes.Count > 0)
            {
                // Fallback used when the weighted draw picks nothing, e.g. when categoryChances
                // lists none of the available categories.
                var randomProductCategory = availableRecipes[0].result.First().category;
                var availableProducts = availableRecipes.SelectMany(rec => rec.result);
                var availableCategories = availableProducts.Select(res => res.category).Distinct();
                // Categories without available products add no weight, so the draw covers only
                // categories that can be reached.
                float totalWeight = categoryChances.Sum(cp => availableCategories.Contains(cp.category) ? cp.probability : 0f);
                // Example: available weights 0.2 and 0.6 give a range of 0 to 0.8; a draw of 0.5
                // passes the first (0.3 left) and lands in the second.
                float rand = (float) ManagerBehaviour<World>.instance.deterministicRandom.NextDouble() * totalWeight;
                for (int i = 0; i < categoryChances.Length; ++i)
                {
                    var cp = categoryChances[i];
                    if (availableCategories.Contains(cp.category))
                    {
                        rand -= cp.probability;
                        if (rand <= 0)
                        {
                            randomProductCategory = cp.category;
                            break;
                        }
                    }
                }

                if (randomProductCategory != null)
                {
                    // Narrows the products to the chosen category, then picks one of them at
                    // random.
                    var availableProductsForCategory = availableProducts.Where(p => p.category.IsInCategory(randomProductCategory)).ToArray();
                    return Utils.RandomItem(availableProductsForCategory, true);
                }
                
                // Reached only when the fallback category itself is null.
                if (availableProducts.Any())
                {
                    return availableProducts.RandomElement();
                }
            }

            return null;
        }

        private List<Recipe> GetAvailableRecipes(OfferContractOptions options, bool forceUpdate = false)
        {
            // Rebuilds on demand or once the timer has run out; otherwise it returns the list from
            // the last rebuild. Callers receive the cache list itself, so a later rebuild changes
            // what they hold.
            if (forceUpdate || Time.unscaledTime > nextRecipeCacheUpdate)
            {
                recipeCache.Clear();
                foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
                {
                    // Products with disableContracts are skipped unless the AnyProduct option is
                    // set.
                    if (product.disableContracts && (options & OfferContractOptions.AnyProduct) == 0)
                    {
                        continue;
                    }
                    foreach (Recipe recipe in RecipeDatabase.instance.GetRecipes(product))
                    {
                        if (IsRecipeUnlocked(options, recipe))
                        {
                            recipeCache.Add(recipe);
                        }
                    }
                }

                // During an active campaign, if the normal rules find nothing, the recipes the
                // active player has unlocked are taken from products whose categories the campaign
                // enables. This step ignores disableContracts and requiredUnlocks.
                if (recipeCache.Count == 0 && ManagerBehaviour<CampaignController>.instance && ManagerBehaviour<CampaignController>.instance.campaignIsActive)
                {
                    foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
                    {
                        if (ManagerBehaviour<CampaignController>.instance.CategoryIsEnabledForContract(product.productCategory))
                        {
                            foreach (Recipe recipe in RecipeDatabase.instance.GetRecipes(product))
                            {
                                if (Player.activeActor.techTree.IsRecipeUnlocked(recipe))
                                {
                                    recipeCache.Add(recipe);
                                }
                            }
                        }
                    }
                }

                // The timer restarts even when the cache ends up empty.
                nextRecipeCacheUpdate = Time.unscaledTime + productCacheUpdateTime;
            }

            return recipeCache;
        }

        private bool IsRecipeUnlocked(OfferContractOptions options, Recipe recipe)
        {
            // Counts the active player plus every AI player that has the recipe unlocked.
            int unlockCount = 0;
            unlockCount += Player.activeActor.techTree.IsRecipeUnlocked(recipe) ? 1 : 0;
            foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
            {
                unlockCount += aiPlayer.techTree.IsRecipeUnlocked(recipe) ? 1 : 0;
            }

            // With no AI players, one unlock by the active player is enough.
            if (ManagerBehaviour<AiPlayerManager>.instance.aiPlayers.count == 0)
            {
                return unlockCount > 0;
            }

            // Example: with requiredUnlocks 2, a recipe unlocked by the player and one AI passes;
            // one unlocked only by the player fails unless IgnoreMinPlayerCountWithUnlock is set.
            if ((options & OfferContractOptions.IgnoreMinPlayerCountWithUnlock) == 0)
            {
                return unlockCount >= requiredUnlocks;
            }

            return unlockCount > 0;
        }

        private int RandomValue(RangedInt rangedInt)
        {
            // Max is exclusive here, unlike RangedInt.RandomInRange.
            return ManagerBehaviour<World>.instance.deterministicRandom.Next(rangedInt.min, rangedInt.max);
        }

        private float RandomValue(RangedFloat rangedfloat)
        {
            // Uniform between min and max, by lerping with a draw in [0, 1).
            return Mathf.Lerp(rangedfloat.minValue, rangedfloat.maxValue, (float)ManagerBehaviour<World>.instance.deterministicRandom.NextDouble());
        }

        void OnEnable()
        {
            // Zeroing the timer makes the first request after the asset loads rebuild the cache.
            nextRecipeCacheUpdate = 0f;
            recipeCache.Clear();
        }
    }
}

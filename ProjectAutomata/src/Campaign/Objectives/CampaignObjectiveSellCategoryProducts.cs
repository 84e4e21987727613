/*
 * Completes when money earned from products in the listed categories reaches totalCost, summing
 * shop sales and sales to the state as the two flags choose. Each category is looked up by its
 * categoryName in the two statistics maps, and a category missing from a map adds nothing.
 * Example: 300 from shops and 200 from state with totalCost 500 completes it.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Sell category products")]
    public class CampaignObjectiveSellCategoryProducts : CampaignObjective
    {
        [Header("Sell location")]
        [FormerlySerializedAs("selledInShops")] public bool soldInShops = true;
        [FormerlySerializedAs("selledToState")] public bool soldToState = true;

        public double totalCost;

        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        public List<DataCategory> categories;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            // No check runs while there is no active player, so progress is left unchanged until
            // one exists.
            if (_isCompleted || Player.activeActor == null)return;

            // A null category list completes the objective at once; an empty list leaves the
            // earned total at 0.
            if (categories == null)
            {
                _isCompleted = true;
                return;
            }

            var localTotalMoneyMade = 0.0;

            foreach (var category in categories)
            {
                var money = 0.0;
                
                if (soldInShops &&
                    statistics.totalMoneyMadeByProductCategoriesInShops.TryGetValue(category.categoryName, out money))
                    localTotalMoneyMade += money;

                if (soldToState &&
                    statistics.totalMoneyMadeByProductCategoriesToState.TryGetValue(category.categoryName, out money))
                    localTotalMoneyMade += money;
            }

            // Progress is shown as formatted currency on every check, whatever the target.
            progressString = Currency.ToString(localTotalMoneyMade) + "/" + Currency.ToString(totalCost);

            if (localTotalMoneyMade >= totalCost)_isCompleted = true;
        }
    }
}

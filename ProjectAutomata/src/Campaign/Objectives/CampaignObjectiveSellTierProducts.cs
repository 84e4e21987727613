/*
 * Completes when money earned from products of one tier, or of all tiers, reaches totalCost,
 * counting shop sales and sales to the state as the flags choose. With allTiers every entry of
 * each enabled list is summed; otherwise only the entry at index productTier is read from each
 * enabled list. Example: tier 2 earned 400 in shops and 100 from state, totalCost 500, both flags
 * on, so it completes.
 */
using Campaign;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Sell tier products")]
    public class CampaignObjectiveSellTierProducts : CampaignObjective
    {
        [Header("Sell location")]
        [FormerlySerializedAs("selledInShops")] public bool soldInShops = true;
        [FormerlySerializedAs("selledToState")] public bool soldToState = true;

        public double totalCost;
        [Range(0, 3)] public int productTier;
        public bool allTiers;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted || Player.activeActor == null)return;

            var localTotalMoneyMade = 0.0;

            if (allTiers)
            {
                //all
                if (soldInShops)
                {
                    for (int i = 0; i < statistics.totalMoneyMadeByProductTiersInShops.Count; i++)
                    {
                        localTotalMoneyMade += statistics.totalMoneyMadeByProductTiersInShops[i];
                    }
                }
                if (soldToState)
                {
                    for (int i = 0; i < statistics.totalMoneyMadeByProductTiersToState.Count; i++)
                    {
                        localTotalMoneyMade += statistics.totalMoneyMadeByProductTiersToState[i];
                    }
                }
            }
            else
            {
                // productTier is used directly as a list index, so it has to be below the length
                // of each enabled list.
                if (soldInShops)localTotalMoneyMade += statistics.totalMoneyMadeByProductTiersInShops[productTier];
                if (soldToState) localTotalMoneyMade += statistics.totalMoneyMadeByProductTiersToState[productTier];
            }

            progressString = Currency.ToString(localTotalMoneyMade) + "/" + Currency.ToString(totalCost);

            if (localTotalMoneyMade >= totalCost)_isCompleted = true;
        }
    }
}

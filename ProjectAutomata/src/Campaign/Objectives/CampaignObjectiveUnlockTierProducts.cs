/*
 * Completes when the active player has unlocked at least productsAmount recipe unlocks of exactly
 * productTier; unlocks of other types or other tiers are not counted. The unlocked list is
 * collected into a reused buffer, cleared before each fill. Example: tier 1, amount 3, with three
 * tier-1 recipe unlocks gives "3/3" and completes it.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Unlock products of tier")]
    public class CampaignObjectiveUnlockTierProducts : CampaignObjective
    {
        [Range(0, 4)] public int productTier;

        [Range(1, 10)] public int productsAmount = 1;

        private readonly List<TechTreeUnlock> _unlocks = new List<TechTreeUnlock>();

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;
            if (Player.activeActor == null)return;
            
            _unlocks.Clear();
            Player.activeActor.techTree.GetUnlocked(_unlocks);

            var unlockedCount = 0;
            
            foreach (var unlock in _unlocks)
            {
                if(unlock.tier != productTier)continue;
                if (unlock is TechTreeRecipeUnlock)
                {
                    unlockedCount++;
                    // Stops counting as soon as the target is reached, writing the final progress
                    // before returning.
                    if (unlockedCount >= productsAmount)
                    {
                        if(productsAmount > 1)progressString = unlockedCount + "/" + productsAmount;
                        _isCompleted = true;
                        return;
                    }
                }
            }
            
            // Reached only when the target was not met, so the progress shows the partial count.
            if(productsAmount > 1)progressString = unlockedCount + "/" + productsAmount;
        }
    }
}

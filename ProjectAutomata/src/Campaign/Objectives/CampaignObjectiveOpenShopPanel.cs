/*
 * Completes once the player has opened shop panels in enough distinct shops, counting home-region
 * shops, non-home-region shops or both depending on the two flags. The two counts are added, not
 * merged; with uniquePanelsAmount 3, two home shops and one non-home shop give "3/3" and complete
 * it.
 */
using System;
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Open shop panel")]
    public class CampaignObjectiveOpenShopPanel : CampaignObjective
    {
        [Range(1, 6)]
        public int uniquePanelsAmount = 1;
        public bool homeRegion = true;
        public bool nonHomeRegion = true;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;

            int localUniquePanelsAmount = 0;

            if (homeRegion)localUniquePanelsAmount += statistics.shopsWhichPanelsWasOpenedHomeRegion.Count;
            if (nonHomeRegion)localUniquePanelsAmount += statistics.shopsWhichPanelsWasOpenedNonHomeRegion.Count;

            // Progress text is only written for targets above 1; a single-panel goal shows none.
            if (uniquePanelsAmount > 1)progressString = localUniquePanelsAmount + "/" + uniquePanelsAmount;

            if (localUniquePanelsAmount >= uniquePanelsAmount)_isCompleted = true;
        }
    }
}

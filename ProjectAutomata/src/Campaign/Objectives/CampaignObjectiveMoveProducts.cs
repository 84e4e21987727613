/*
 * Objective that adds the road and/or rail product counts from the statistics, depending on which
 * flags are set, and completes once the sum reaches amount; it then stays complete. With both
 * flags off the sum is 0, and with amount left at 0 the first check completes it.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Move Products")]
    public class CampaignObjectiveMoveProducts : CampaignObjective
    {
        public int amount;
        public bool byRoads = true;
        public bool byRail = true;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;

            var productMoved = 0;
            if (byRoads)
                productMoved += statistics.productsMovedByRoad;
            if (byRail)
                productMoved += statistics.productsMovedByRail;
            
            progressString = productMoved + "/" + amount;
            if (productMoved >= amount)
            {
                _isCompleted = true;
            }
        }
    }
}

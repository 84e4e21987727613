/*
 * Objective that completes once the statistics' count of completed dynamic events reaches amount,
 * and stays complete afterwards. Progress text such as "1/2" is written only when amount is above
 * 1.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Complete dynamic events")]
    public class CampaignObjectiveCompleteDynamicEvents : CampaignObjective
    {
        public int amount = 1;
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;
            
            if (amount > 1)
            {
                progressString = statistics.dynamicEventsCompleted + "/" + amount;
            }
            
            if (statistics.dynamicEventsCompleted >= amount)
            {
                _isCompleted = true;
            }
        }
    }
}

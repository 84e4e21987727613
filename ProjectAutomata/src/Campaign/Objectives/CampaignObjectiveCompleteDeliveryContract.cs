/*
 * Objective that completes once the statistics' delivery contract count reaches amount, and stays
 * complete afterwards. Progress text such as "2/3" is written only when amount is above 1.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Complete delivery contract")]
    public class CampaignObjectiveCompleteDeliveryContract : CampaignObjective
    {
        public int amount = 1;
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;

            if (amount > 1)
            {
                progressString = statistics.deliveryContractsCompleted + "/" + amount;
            }
            
            if (statistics.deliveryContractsCompleted >= amount)
            {
                _isCompleted = true;
            }
        }
    }
}

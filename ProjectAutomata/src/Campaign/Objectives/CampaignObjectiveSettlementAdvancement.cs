/*
 * Completes when the recorded number of settlement advancements reaches settlementAdvancedTimes,
 * with "count/target" progress only for targets above 1.
 */
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Settlement Advancement")]
    public class CampaignObjectiveSettlementAdvancement : CampaignObjective
    {
        public int settlementAdvancedTimes = 1;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;

            if (settlementAdvancedTimes > 1)
                progressString = statistics.settlementAdvancementCount + "/" + settlementAdvancedTimes;
            
            if (statistics.settlementAdvancementCount >= settlementAdvancedTimes)_isCompleted = true;
        }
    }
}

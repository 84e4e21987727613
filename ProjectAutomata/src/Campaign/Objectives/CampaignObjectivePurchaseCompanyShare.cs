/*
 * Completes when the player's count of purchased company shares reaches amount, showing
 * "count/amount" progress only when amount is above 1.
 */
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Purchase Company Share")]
    public class CampaignObjectivePurchaseCompanyShare : CampaignObjective
    {
        public int amount = 1;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;

            if (amount > 1)progressString = statistics.playerPurchasedCompanySharesCount + "/" + amount;

            if (statistics.playerPurchasedCompanySharesCount >= amount)_isCompleted = true;
        }
    }
}

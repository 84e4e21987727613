/*
 * Objective that completes once the active actor's profit from GameDate.MIN_DATE to today reaches
 * totalProfit, and stays complete afterwards. Until then its progress shows both sums formatted as
 * currency; nothing is checked while there is no active actor.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Made profit")]
    public class CampaignObjectiveMadeProfit : CampaignObjective
    {
        public double totalProfit;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted || Player.activeActor == null)
                return;
            
            var playerProfitAmount = Player.activeActor.money.GetProfit(GameDate.MIN_DATE, ManagerBehaviour<TimeManager>.instance.today);
            progressString = Currency.ToString(playerProfitAmount) + "/" + Currency.ToString(totalProfit);
            if (playerProfitAmount >= totalProfit)
            {
                _isCompleted = true;
            }
        }
    }
}

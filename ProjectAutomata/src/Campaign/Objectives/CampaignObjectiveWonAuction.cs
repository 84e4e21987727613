/*
 * Marks a campaign objective completed once the campaign statistics reach a set count of won
 * auctions.
 */
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Won auction")]
    public class CampaignObjectiveWonAuction : CampaignObjective
    {
        public int amount = 1;
        public bool onlyContractAuctionCounts;
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            // A completed objective stays completed and is never rechecked.
            if (_isCompleted)return;

            // Only contract auctions count when the flag is set; otherwise every won auction
            // counts.
            if (onlyContractAuctionCounts)
            {
                // The check is at least, not exactly: with amount 3, a count of 3 or 5 completes
                // it.
                if (statistics.contractAuctionsWon >= amount)_isCompleted = true;
            }
            else
            {
                if (statistics.auctionsWon >= amount) _isCompleted = true;    
            }
        }
    }
}

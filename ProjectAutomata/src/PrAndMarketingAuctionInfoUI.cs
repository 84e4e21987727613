/*
 * Keeps the auctioning settlement and the reward event so eventDescrition can return that event's
 * cached description for the auction panel.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PrAndMarketingAuctionInfoUI : AuctionInfoUI
    {
        private SettlementBase _settlement;
        private PrAndMarketingEvent _rewardEvent;
        public string eventDescrition => _rewardEvent.GetFormattedDescription(_settlement);

        public override void Initialize(Auction auction)
        {
            // Both casts throw for auctions that are not PR and marketing auctions.
            _settlement = (SettlementBase) auction.auctioner;

            var reward = (PrAndMarketingAuctionReward) auction.reward;
            _rewardEvent = reward.rewardEvent;
        }
    }
}

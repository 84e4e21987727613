/*
 * Auction reward that, when claimed, starts its PR and marketing event at the auctioning
 * settlement for the winning actor. The settlement and event are saved with it; reset, serialize
 * and deserialize do nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PrAndMarketingAuctionReward : IAuctionReward
    {
        [SavegameSerialized] private SettlementBase _settlement;
        [SavegameSerialized] private PrAndMarketingEvent _rewardEvent;

        public PrAndMarketingAuctionReward()
        {
        }

        public PrAndMarketingAuctionReward(SettlementBase settlement, PrAndMarketingEvent rewardEvent)
        {
            _settlement = settlement;
            _rewardEvent = rewardEvent;
        }

        public PrAndMarketingEvent rewardEvent => _rewardEvent;

        public void ClaimReward(IActor actor)
        {
            // A settlement without a PrAndMarketingEventSource cannot run the event, so claiming
            // throws; ActivateEvent also throws if an event is already running there.
            var source = _settlement.GetComponent<PrAndMarketingEventSource>();
            if (source == null)
                throw new System.InvalidOperationException();

            source.ActivateEvent(_rewardEvent, actor);
        }

        public void ResetReward()
        {
        }

        public void Serialize()
        {
        }

        public void Deserialize()
        {
        }

        public Building GetContext() => null;
    }
}

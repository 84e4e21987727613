/*
 * The abstract step that computes an auction's opening bid for a settlement and reward event.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class PrAndMarketingAuctionExtraInfo : ScriptableObject
    {
        public abstract float GetStartingBid(SettlementBase settlement, PrAndMarketingEventDefinition e);
    }
}

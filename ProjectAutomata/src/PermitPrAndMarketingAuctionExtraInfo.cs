/*
 * Computes a permit auction's opening bid as the region's current permit cost scaled by a factor
 * taken from a configured range.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Permit Auction Extra Info")]
    public class PermitPrAndMarketingAuctionExtraInfo : PrAndMarketingAuctionExtraInfo
    {
        public RangedFloat permitCostModifier;

        public override float GetStartingBid(SettlementBase settlement, PrAndMarketingEventDefinition e)
        {
            // For example, with a permit cost of 1000 and a factor of 0.8, the starting bid is
            // 800.
            var start = permitCostModifier.RandomInRange();
            return ManagerBehaviour<PermitManager>.instance.GetPermitCost(settlement.region) * start;
        }
    }
}

/*
 * Prices an assets-auction bid as a percentage of the reward's value. That value is a share of the
 * buildings' base costs plus the permit cost of each region for the reward's permit type.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [Serializable]
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/AssetsBidController")]
    [SavegameGameDataObject]
    public class AssetsBidController : MoneyBidController {
        public float buildingCostPercentage = .5f;

        public override float CalculateAmount(IAuctionReward reward, Bid bid) {
                AssetsAuctionReward assetReward = reward as AssetsAuctionReward;
            
            float totalBuildingCost = assetReward.buildings.Select(b => b.baseCost).Sum() * buildingCostPercentage;
            int totalPermitCost = assetReward.regions.Select(r => ManagerBehaviour<PermitManager>.instance.GetPermitCost(r, assetReward.permitType)).Sum();
            // Example: buildings with base costs 1000 and 2000 at 0.5 give 1500, and permits of
            // 500 bring the total to 2000. A bid amount of 10 is read as 10 percent, which yields
            // 200.
            return (totalBuildingCost + totalPermitCost) * (bid.amount * 0.01f);
        }

        public override string FormatBid(Bid bid, IAuctionReward reward) {
            return $"{bid.amount}% ({Currency.ToString(CalculateAmount(reward, bid))})";
        }
    }
}

/*
 * A reward generator whose contract is set in code before each use. GenerateReward wraps the
 * contract current at that moment in a ContractAuctionReward.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/Contract Reward Generator")]
    public class ContractRewardGenerator : AuctionRewardGenerator
    {
        public Contract contract { get; set; }

        public override IAuctionReward GenerateReward()
        {
            return new ContractAuctionReward(contract);
        }
    }
}

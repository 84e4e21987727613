/*
 * Bid rules for contract auctions, where a bid is a percentage of the product's market value.
 * Every bid is accepted. Settling moves no money; instead it writes the contract's reward and its
 * failure penalty from the winning percentage.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Auctions/ContractBidController")]
    public class ContractBidController : BidController
    {
        public float contractFailurePenalty = 0.5f;

        public override void Pay(Bid bid, IAuctionReward reward, IActor auctioner)
        {
            // Other reward types, and contracts that are not delivery contracts, are left
            // untouched.
            if (!(reward is ContractAuctionReward contractReward) || !(contractReward.contract is DeliveryContract contract))
			{
				return;
			}
			// Example: price 20, bid 80 and amount 50 give 20 × 0.8 × 50 = 800 as reward. With the
			// default factor of 0.5 the penalty is 400.
			ulong rewardValue = CalculateReward(contract, bid);
			contract.reward = new ContractResult(rewardValue, 1);
            ulong penalty = (ulong)(rewardValue * contractFailurePenalty);
            contract.penalty = new ContractResult(penalty, -1);
        }

        public override bool Verify(Bid bid, IAuctionReward reward)
        {
            return true;
        }

        public override string FormatBid(Bid bid, IAuctionReward reward)
        {
            if (!(reward is ContractAuctionReward contractReward))
            {
                return string.Empty;
            }
            ulong rewardValue = CalculateReward(contractReward?.contract, bid);
            return $"{bid.amount}% ({Currency.ToString(rewardValue)})";
        }

        private ulong CalculateReward(Contract contract, Bid bid)
        {
            if (contract == null)
            {
                return 0;
            }
            float price = ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(contract.product);
			float personalDiscount = 0.01f * bid.amount;
			// The ulong cast truncates the float result toward zero.
			return (ulong)(price * personalDiscount * contract.amount);
        }
    }
}

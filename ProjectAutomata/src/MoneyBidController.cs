/*
 * Bid rules for plain money auctions. A bid is valid when the bidder can pay its amount without a
 * negative balance. The winner's payment goes to the auctioneer under the configured bill
 * category.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/MoneyBidController")]
    [SavegameGameDataObject]
    public class MoneyBidController : BidController
    {
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory billCategory;

        public override void Pay(Bid bid, IAuctionReward reward, IActor auctioner)
        {
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(bid.bidder.money, auctioner.money, CalculateAmount(reward, bid), billCategory);
        }

        public override bool Verify(Bid bid, IAuctionReward reward)
        {
            return bid.bidder.money.CanPayWithoutGoingNegative(CalculateAmount(reward, bid));
        }

        /// <summary>
        /// Both Verify and Pay go through this method, so the amount checked is the amount charged,
        /// including in subclasses that override it.
        /// </summary>
        public virtual float CalculateAmount(IAuctionReward reward, Bid bid)
        {
            return bid.amount;
        }

        public override string FormatBid(Bid bid, IAuctionReward reward)
        {
            return Currency.ToString(bid.amount);
        }
    }
}

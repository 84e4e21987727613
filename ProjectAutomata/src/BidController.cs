/*
 * Sets the rules for bidding in an auction. Subclasses decide whether a bid is allowed, how the
 * winner pays and how a bid is displayed. This base class orders bids and computes the next bid
 * from a fixed step and an optional threshold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [SavegameGameDataObject]
    public abstract class BidController : ScriptableObject, IComparer<Bid>
    {
        public enum BidType
        {
            ASCENDING, DESCENDING
        }

        public abstract bool Verify(Bid bid, IAuctionReward reward);

        public abstract void Pay(Bid bid, IAuctionReward reward, IActor auctioner);

        public abstract string FormatBid(Bid bid, IAuctionReward reward);

        public virtual Bid CreateBid(IActor bidder, float amount)
        {
            return new Bid(bidder, amount);
        }

        /// <summary>
        /// Ascending auctions sort higher amounts first and descending ones sort lower amounts
        /// first, so in either type the best bid comes first.
        /// </summary>
        public virtual int Compare(Bid x, Bid y)
        {
            if (bidType != BidType.DESCENDING)
			{
				return y.amount.CompareTo(x.amount);
			}
			return x.amount.CompareTo(y.amount);
        }

        public float NextBid(float lastBid)
        {
            // Example: ascending with step 100 and threshold 1,000 turns a last bid of 950 into
            // 1,000, not 1,050. Descending with step 5 and threshold 10 turns 12 into 10, not 7.
            float nextBid = lastBid + (bidType == BidType.ASCENDING ? bidAmount : -bidAmount);
            if (useThreshold)
            {
                if (bidType == BidType.ASCENDING)
                {
                    return Mathf.Min(nextBid, threshold);
                }
                return Mathf.Max(nextBid, threshold);
            }
            return nextBid;
        }

        public float bidAmount;

        public bool useThreshold;

        public float threshold;

        public BidType bidType;
    }
}

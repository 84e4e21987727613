/*
 * A data asset that describes one kind of auction: its bid rules, reward generator, optional
 * custom info UI, title, starting bid and default duration. GenerateAuction builds an Auction from
 * these values plus a reward supplied by the caller, for instance one from rewardGenerator. The
 * overloads replace the default duration, or both the duration and the starting bid.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/AuctionDefinition")]
    [SavegameGameDataObject(gameDataType = "auctionDefinitions")]
    public class AuctionDefinition : ScriptableObject
    {
        public virtual bool showAuctioneer => true;

        [GameDataObjectProperty(typeof(BidController))]
        public BidController bidController;

        [GameDataObjectProperty(typeof(AuctionRewardGenerator))]
        public AuctionRewardGenerator rewardGenerator;

        /// <summary>
        /// Lets serialized data stored under the name cusctomAuctionInfo load into this field.
        /// </summary>
        [GameDataObjectProperty(typeof(AuctionInfoUI))]
        [FormerlySerializedAs("cusctomAuctionInfo")]
        public AuctionInfoUI customAuctionInfo;

        public string title;

        public float startingBid = 0f;

        public int duration;

        /// <summary>
        /// Returns null instead of throwing when the configured generator is not a T.
        /// </summary>
        public T GetRewardGenerator<T>() where T : AuctionRewardGenerator
        {
            return rewardGenerator as T;
        }

        public Auction GenerateAuction(IActor auctioner, IAuctionReward reward)
        {
            return new Auction(this, duration, startingBid, bidController, reward, auctioner);
        }

        public Auction GenerateAuction(int auctionDuration, IActor auctioner, IAuctionReward reward)
        {
            return new Auction(this, auctionDuration, startingBid, bidController, reward, auctioner);
        }

        public Auction GenerateAuction(int auctionDuration, int auctionStartingBid, IActor auctioner,
            IAuctionReward reward)
        {
            return new Auction(this, auctionDuration, auctionStartingBid, bidController, reward, auctioner);
        }
    }
}

/*
 * An actor's role in auctions: the current auction, its last bid, starting and ending an auction,
 * and bidding, with CanBid as a check.
 */
namespace ProjectAutomata
{
	public interface IAuctionsAgent
	{
		Auction currentAuction { get; }

		float lastBidAmount { get; }

		Bid lastBid { get; }

		bool hasBid { get; }

		void StartAuction(Auction auction);

		void EndAuction();

		void MakeBid();

		bool CanBid();
	}
}

/*
 * Wraps an Auction for display. Title, start bid, auctioneer and remaining days pass straight
 * through. The bidder list holds one entry per AI player other than the active player and is
 * rebuilt on every bid placed. The start bid is formatted as a Bid created once for the active
 * player.
 */
namespace ProjectAutomata
{
	using System.Collections.Generic;

	public class AuctionViewModel
	{
		private Auction _auction;
		private Bid _startBid;
		public string title
		{
			get
			{
				return this._auction.title;
			}
		}

		public string startBid
		{
			get
			{
				return this._auction.FormatBid(this._startBid);
			}
		}

		public bool showAuctioneer
		{
			get
			{
				return this._auction.showAuctioneer;
			}
		}

		public string auctioner
		{
			get
			{
				if (!string.IsNullOrEmpty(this._auction.auctioner.actorName))
				{
					return this._auction.auctioner.actorName;
				}
				// Falls back to "Unknown" when the auctioneer name is null or empty.
				return "Unknown";
			}
		}

		public int remainingDays
		{
			get
			{
				return this._auction.remainingDays;
			}
		}

		public List<BidderViewModel> bidders = new List<BidderViewModel>();

		public AuctionViewModel(Auction auction)
		{
			this._auction = auction;
			this._startBid = this._auction.bidController.CreateBid(Player.activeActor, this._auction.startBid);
			auction.onBidPlaced += OnBidPlaced;
			this.UpdateBids();
		}

		public void OnBidPlaced(Bid obj)
		{
			this.UpdateBids();
		}

		private void UpdateBids()
		{
			// Clearing and rebuilding drops removed actors and refreshes each entry's bid.
			this.bidders.Clear();
			foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
			{
				if (!actor.Equals(Player.activeActor) && actor is AiPlayer)
				{
					BidderViewModel item = new BidderViewModel(this._auction, actor);
					item.bid = this._auction.GetBid(actor);
					this.bidders.Add(item);
				}
			}
		}

		public void MoveToAuctioneer()
		{
			// The camera moves only when the auctioneer is a Settlement; other auctioneers are
			// skipped.
			Settlement settlement = this._auction.auctioner as Settlement;
			if (settlement != null)
			{
				ManagerBehaviour<CameraManager>.instance.LookAt(settlement.region.regionalBuilding, LookAtMovementType.ANIMATED, 1f);
			}
		}
	}
}

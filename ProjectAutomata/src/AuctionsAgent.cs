/*
 * Tracks, for one actor, the auction in progress. It follows the manager's start and end events,
 * remembers this actor's latest bid, and places bids through the current auction. Only the last
 * bid is saved. The current auction is set again when the manager re-raises its start event after
 * a load.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class AuctionsAgent : ActorComponent, IAuctionsAgent
	{
		protected Auction _currentAuction;

		public Auction currentAuction => _currentAuction;

		[SavegameSerialized]
		protected Bid _lastBid;

		/// <summary>
		/// Zero when the actor has not bid in this auction.
		/// </summary>
		public float lastBidAmount => _lastBid?.amount ?? 0f;

		public Bid lastBid => _lastBid;

        public bool hasBid => _lastBid != null;

		private void Start()
		{
			ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded += AuctionEnded;
			ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted += StartAuction;
		}

		public virtual void EndAuction()
		{
			_currentAuction = null;
			_lastBid = null;
		}

		public virtual bool CanBid()
		{
			if (_currentAuction == null)
			{
				return false;
			}
			// Tests whether the next bid amount would be accepted without placing it, using the
			// auction's own bid controller.
			Bid bid = _currentAuction.bidController.CreateBid(actor, _currentAuction.nextBid);
			return _currentAuction.bidController.Verify(bid, _currentAuction.reward);
		}

		public virtual void MakeBid()
		{
			if (_currentAuction == null)
			{
				return;
			}
			Bid bid = null;
			// The bid is remembered only when the auction accepts it, so a rejected attempt keeps
			// the previous last bid.
			if (_currentAuction.MakeBid(actor, out bid))
			{
				_lastBid = bid;
			}
		}

		public virtual void StartAuction(Auction auction)
		{
			_currentAuction = auction;
			_lastBid = null;
			// Recovers the first bid this actor made in this auction. This matters when the start
			// event is replayed after a savegame load.
			foreach (Bid bid in _currentAuction.bids)
			{
				if (bid.bidder == actor)
				{
					_lastBid = bid;
					break;
				}
			}
		}

        private void OnDestroy()
        {
            // The manager may already be gone during teardown, so the agent unsubscribes only if
            // it still exists.
            if(ManagerBehaviour<AuctionsManager>.instance != null)
            {
			    ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded -= AuctionEnded;
			    ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted -= StartAuction;
            }
        }

		private void AuctionEnded(Auction auction)
		{
			EndAuction();
		}
	}
}

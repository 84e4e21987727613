/*
 * Display data for one AI bidder in an auction: name, color, current bid and whether it leads. The
 * owner assigns the bid after construction; the color is copied once, while the other values read
 * the actor or auction live.
 */
namespace ProjectAutomata
{
	using System;
	using UnityEngine;

	[Serializable]
	public class BidderViewModel
	{
		private Auction _auction;
		public Bid bid { get; set; }

		public int id
		{
			get
			{
				return this.actor.id;
			}
		}

		public IActor actor { get; }

		public string actorName
		{
			get
			{
				if (!string.IsNullOrEmpty(this.actor.actorName))
				{
					return this.actor.actorName;
				}
				// Unnamed actors are labeled by id, so id 3 gives "AI Player 3".
				return "AI Player " + this.id;
			}
		}

		public string amountString
		{
			get
			{
				if (this.bid != null)
				{
					return this._auction.FormatBid(this.bid);
				}
				// Bidders without a bid show an empty amount.
				return "";
			}
		}

		public bool hasBid
		{
			get
			{
				return this.bid != null;
			}
		}

		public Color actorColor { get; private set; }

		public bool isHighesBid
		{
			get
			{
				Bid highestBid = this._auction.highestBid;
				return this.actor.Equals((highestBid != null) ? highestBid.bidder : null);
			}
		}

		public BidderViewModel(Auction auction, IActor actor)
		{
			this._auction = auction;
			this.actor = actor;
			this.actorColor = actor.color;
		}
	}
}

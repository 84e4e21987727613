/*
 * Player-facing auction panel. After the world is ready it subscribes to the auction manager. When
 * an auction starts, it builds a view model and a reward-specific info widget; when the auction
 * ends, it clears them. Each placed bid refreshes a cached bid delta, the amount the player's next
 * bid changes the price by, and plays a sound for the bidder. The string and bool properties read
 * the player's auctions agent live for binding, and an auction's end hides the panel and gives win
 * or loss feedback.
 */
namespace ProjectAutomata
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class AuctionUIPanel : ManagerBehaviour<AuctionUIPanel>, IWorldReadyListener
	{
		private IAuctionsAgent playerAgent;
		public GameObject panel;
		/// <summary>
		/// Bid built from the gap between the auction's next bid and the player's last bid.
		/// </summary>
		private Bid _bidDelta;
		public Transform customAuctionInfo;
		public AuctionViewModel currentAuction;
		public AudioEvent playerBidAudioEvent;
		public AudioEvent aiBidAudioEvent;
		public AudioEvent auctionEndAiWinAudioEvent;
		public AudioEvent auctionEndPlayerWinAudioEvent;
		public AudioEvent auctionStartAudioEvent;
		public NotificationSpecification winAlertNotification;
		public NotificationSpecification loseAlertNotification;

		private string deltaBidSign
		{
			get
			{
				// Ascending auctions raise bids and others lower them, so the sign says whether
				// the delta is added or subtracted.
				BidController.BidType bidType = this.playerAgent.currentAuction.bidController.bidType;
				return ((bidType == BidController.BidType.ASCENDING) ? "+" : "-");
			}
		}

		public string playerBid
		{
			get
			{
				// Shows "0" before the player's first bid.
				if (!this.playerAgent.hasBid)
				{
					return "0";
				}
				Auction currentAuction = this.playerAgent.currentAuction;
				return ((currentAuction != null) ? currentAuction.FormatBid(this.playerAgent.lastBid) : null);
			}
		}

		public string playerName
		{
			get
			{
				return Player.activeActor.actorName;
			}
		}

		public Color playerColor
		{
			get
			{
				return Player.activeActor.color;
			}
		}

		public string bidAmount
		{
			get
			{
				Auction currentAuction = this.playerAgent.currentAuction;
				// While the player leads, the standing bid is shown. Otherwise the delta is shown,
				// signed only once the player has bid: next bid 1200 after a last bid of 1000 in
				// an ascending auction shows "+" and the formatted 200.
				if (this.isHighest)
				{
					return currentAuction.FormatBid(this.playerAgent.lastBid);
				}
				return (this.playerAgent.hasBid ? this.deltaBidSign : string.Empty) + currentAuction.FormatBid(this._bidDelta);
			}
		}

		public bool isHighest
		{
			get
			{
				Bid highestBid = this.playerAgent.currentAuction.highestBid;
				return Player.activeActor.Equals((highestBid != null) ? highestBid.bidder : null);
			}
		}

		public bool canBid
		{
			get
			{
				return this.playerAgent.CanBid();
			}
		}

		public bool isHidden
		{
			get
			{
				return !this.panel.activeInHierarchy;
			}
		}

		public bool isHiddenAndHasAuction
		{
			get
			{
				return this.isHidden && this.currentAuction != null;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted += AuctionStarted;
			ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded += AuctionEnded;
			this.playerAgent = Player.activeActor.Get<AuctionsAgent>();
		}

		public void MakeBid()
		{
			// A click is ignored when the player already holds the highest bid; after that, the
			// agent's own CanBid check decides.
			if (ManagerBehaviour<AuctionsManager>.instance.currentAuction != null)
			{
				Bid highestBid = ManagerBehaviour<AuctionsManager>.instance.currentAuction.highestBid;
				if (highestBid?.bidder?.Equals(Player.activeActor) == true)
				{
					return;
				}
			}
			if (!this.playerAgent.CanBid())
			{
				return;
			}
			this.playerAgent.MakeBid();
			this.UpdateBidDelta();
		}

		private void AuctionEnded(Auction auction)
		{
			this.currentAuction = null;
			auction.onBidPlaced -= OnBidPlaced;
			// Destroys every info widget that AuctionStarted put under this transform.
			foreach (object obj in this.customAuctionInfo)
			{
				UnityEngine.Object.Destroy(((Transform)obj).gameObject);
			}
			this.panel.SetActive(false);
			// With no bids at all, no end sound or notification plays.
			if (auction.highestBid != null)
			{
				// The player's win gives the win sound and notice; otherwise the AI-win sound
				// plays, and the loss notice goes out only if the player bid at all.
				if (auction.highestBid.bidder == Player.activeActor)
				{
					SoundManager.instance.PlayOneShot(this.auctionEndPlayerWinAudioEvent, null, GameOptions.soundEffectsValue, 0);
					ManagerBehaviour<NotificationManager>.instance.AddNotification(this.winAlertNotification, auction.reward.GetContext(), auction.definition.title);
					return;
				}
				SoundManager.instance.PlayOneShot(this.auctionEndAiWinAudioEvent, null, GameOptions.soundEffectsValue, 0);
				if (auction.bids.Any((Bid b) => b.bidder == Player.activeActor))
				{
					ManagerBehaviour<NotificationManager>.instance.AddNotification(this.loseAlertNotification, auction.reward.GetContext(), auction.definition.title);
				}
			}
		}

		private void AuctionStarted(Auction auction)
		{
			this.currentAuction = new AuctionViewModel(auction);
			auction.onBidPlaced += OnBidPlaced;
			// The widget prefab comes from the auction definition, so each auction kind shows its
			// own details; the widget reads the reward in Initialize.
			UnityEngine.Object.Instantiate<AuctionInfoUI>(auction.definition.customAuctionInfo, this.customAuctionInfo).Initialize(auction);
			// The delta is computed before the panel shows, so bindings read a current value.
			this.UpdateBidDelta();
			this.panel.SetActive(true);
			SoundManager.instance.PlayOneShot(this.auctionStartAudioEvent, null, GameOptions.soundEffectsValue, 0);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Guards against the manager having been destroyed first during teardown.
			if (ManagerBehaviour<AuctionsManager>.instance)
			{
				ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted -= AuctionStarted;
			}
		}

		private void UpdateBidDelta()
		{
			// The absolute difference keeps the delta positive in both directions: a descending
			// auction with next bid 800 and last bid 1000 gives 200, shown as "-200".
			this._bidDelta = this.playerAgent.currentAuction.bidController.CreateBid(Player.activeActor, Mathf.Abs(this.playerAgent.currentAuction.nextBid - this.playerAgent.lastBidAmount));
		}

		private void OnBidPlaced(Bid obj)
		{
			this.UpdateBidDelta();
			if (obj.bidder == Player.activeActor)
			{
				SoundManager.instance.PlayOneShot(this.playerBidAudioEvent, null, GameOptions.soundEffectsValue, 0);
				return;
			}
			SoundManager.instance.PlayOneShot(this.aiBidAudioEvent, null, GameOptions.soundEffectsValue, 0);
		}

		public void Open()
		{
			// The panel is reopened only while an auction is live.
			if (this.currentAuction != null)
			{
				this.panel.SetActive(true);
			}
		}
	}
}

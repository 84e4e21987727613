/*
 * Bids automatically for an AI player. On each auction start and after every placed bid, it draws
 * a new hesitation time from the personality's evaluator. It counts that time down each frame
 * while it is not the highest bidder, then asks the evaluator once whether to bid. It also fixes a
 * money threshold per auction as a random fraction of the local player's balance.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class AutoBiddingAuctionsAgent : AuctionsAgent
	{
		public AiPlayer aiPlayer => actor as AiPlayer;

		private AiAuctionsEvaluator evaluator => aiPlayer.personality.auctions;

		[SavegameSerialized]
		private float _moneyThreshold;
		public float currentAuctionMoneyThreshold => _moneyThreshold;

		private bool auctionOngoing => _currentAuction != null;

		private bool isHighestBidder => _currentAuction.highestBid?.bidder == aiPlayer;

		[SavegameSerialized]
		private float _hesitationTimer;

		public override void StartAuction(Auction auction)
		{
			base.StartAuction(auction);
			auction.onBidPlaced += OnBidPlaced;
			// Based on the local player's balance, not this AI's. Example: a balance of 10,000 and
			// a drawn factor of 0.5 give a threshold of 5,000.
			_moneyThreshold = (float)ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.activeActor.money) * evaluator.localPlayerBalanceRange.RandomInRange(false);
			UpdateHesitation();
		}

		public override void EndAuction()
		{
			_currentAuction.onBidPlaced -= OnBidPlaced;
			base.EndAuction();
		}

		private void OnBidPlaced(Bid bid)
		{
			UpdateHesitation();
		}

		private void UpdateHesitation()
		{
			_hesitationTimer = evaluator.GetHesitationTime();
		}

		protected virtual bool EvaluateAuction(Auction auction, Bid lastBid)
		{
			return evaluator.ShouldBid(auction, lastBid, aiPlayer);
		}

		private void Update()
		{
			if (!auctionOngoing || isHighestBidder)
			{
				return;
			}
			_hesitationTimer -= Time.deltaTime;
			if (_hesitationTimer < 0f)
			{
				if (EvaluateAuction(_currentAuction, _lastBid))
				{
					MakeBid();
				}
				// Infinity stops further evaluations until the next placed bid resets the timer,
				// so each bid allows at most one decision.
				_hesitationTimer = float.PositiveInfinity;
			}
		}

        private void OnDestroy()
        {
            if(_currentAuction != null)
            {
                _currentAuction.onBidPlaced -= OnBidPlaced;
            }
        }
	}
}

/*
 * Holds one auction's saved state: the definition, start bid, bid controller, reward, auctioneer
 * and bids. Bids enter through MakeBid, which asks the controller to verify them and replaces any
 * earlier bid by the same bidder. It then re-sorts the list with the controller as comparer, so
 * the first entry is treated as the highest, and raises the threshold and bid-placed events. Time
 * left is counted from the start date. StartAuction sets that date, and each successful actor bid
 * moves it to today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameSpecialSerialized]
    public class Auction {
        [SavegameSerialized] 
        private int _duration;
        [SavegameSerialized] 
        private float _startBid;
        [SavegameSerialized(isGameDataEntity = true)] 
        private BidController _bidder;
        [SavegameSerialized()]
        private IAuctionReward _reward;
        [SavegameSerialized()]
        private List<Bid> _bids = new List<Bid>();
        [SavegameSerialized()]
        private GameDate _startDate;
        [SavegameSerialized()]
        private IActor _auctioner;
        [SavegameSerialized(isGameDataEntity = true)]
        private AuctionDefinition _definition;
        [SavegameSerialized()]
        private string _description;
        
        public Action onThresholdReached;

        public event Action<Bid> onBidPlaced;

        public string description => _description;
        public string title => _definition.title;

        public int duration => _duration;
        public float startBid => _startBid;
        /// <summary>
        /// Until anyone bids, the next bid is the start bid. After that, the controller derives the
        /// next bid from the current highest amount.
        /// </summary>
        public float nextBid => _bids.Count == 0 ? startBid : _bidder.NextBid(highestBid.amount);
        public BidController bidController => _bidder;
        public IAuctionReward reward => _reward;
        /// <summary>
        /// Elapsed days are clamped at zero, subtracted from the duration, and the result is
        /// clamped at zero again. Example: duration 10 with 4 days elapsed gives 6; a start date
        /// later than today counts as 0 days elapsed.
        /// </summary>
        public int remainingDays => Mathf.Max(0, duration - Mathf.Max(0, (ManagerBehaviour<TimeManager>.instance.today - _startDate).CountDays()));
        public bool isOver => remainingDays <= 0;
        /// <summary>
        /// Relies on PlaceBid keeping the list sorted by the controller, so index 0 is the top bid.
        /// </summary>
        public Bid highestBid => _bids.Count == 0 ? null : _bids[0];
        public bool showAuctioneer => _definition.showAuctioneer;
        public IActor auctioner => _auctioner;
        /// <summary>
        /// Wraps the internal list in a new read-only view on each read.
        /// </summary>
        public ReadOnlyList<Bid> bids => new ReadOnlyList<Bid>(_bids);
        
        public AuctionDefinition definition => _definition;
        
        public Auction() {}

        public Auction(AuctionDefinition definition, int duration, float startBid, BidController bidder, IAuctionReward reward, IActor auctioner) {
            _definition = definition;
            _duration = duration;
            _startBid = startBid;
            _bidder = bidder;
            _reward = reward;
            _auctioner = auctioner;
        }

        public void SetDescription(string description) {
            _description = description;
        }

        public void StartAuction(GameDate startDate) {
            Debug.Log("Starting auction!");
            _startDate = startDate;
        }

        public bool MakeBid(IActor actor, out Bid bid) {
            // The actor bids exactly nextBid. On success the start date moves to today, so the
            // full duration counts again from this bid.
            Bid actorBid = bidController.CreateBid(actor, nextBid);
            if (PlaceBid(actorBid)) {
                bid = actorBid;
                _startDate = ManagerBehaviour<TimeManager>.instance.today;
                return true;
            }
            bid = null;
            return false;
        }
        
        /// <summary>
        /// Places a ready-made bid without moving the start date.
        /// </summary>
        public bool MakeBid(Bid bid) {
            return PlaceBid(bid);
        }

        private bool PlaceBid(Bid bid) {
            // Looked up before verification so that a verified bid from an existing bidder
            // overwrites their entry rather than adding a second one.
            int existingBid = _bids.FindIndex(b => b.bidder == bid.bidder);
            if (bidController.Verify(bid, reward)) {
                if (existingBid >= 0) {
                    _bids[existingBid] = bid;
                } else _bids.Add(bid);

                // The controller is the comparer, so it decides which bid ends up first.
                _bids.Sort(_bidder);
                // Fires only when the controller uses a threshold and the top amount approximately
                // equals it.
                if (_bidder.useThreshold && Mathf.Approximately(_bidder.threshold, highestBid.amount)) {
                    onThresholdReached?.Invoke();
                }
                
                // Raised after sorting, so handlers see the updated order and highestBid.
                onBidPlaced?.Invoke(bid);
                return true;
            }

            return false;
        }

        public Bid GetBid(IActor actor) => bids.FirstOrDefault(b => b.bidder == actor);
        public string FormatBid(Bid bid) => _bidder.FormatBid(bid, _reward);
        
        /// <summary>
        /// The reward has its own serialize and deserialize steps, which the savegame hooks forward
        /// to.
        /// </summary>
        public void OnSavegameDeserialize() {
            _reward.Deserialize();
        }

        public void OnSavegameSerialize() {
            _reward.Serialize();
        }

        public override string ToString() {
            return definition.title + " (" + _reward.ToString() + ")";
        }
    }
}

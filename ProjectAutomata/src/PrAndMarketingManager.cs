/*
 * Schedules PR and marketing auctions. On each day end it either counts down a cooldown or rolls a
 * daily chance that grows after every failed roll. On success it picks a valid auction definition
 * and a settlement with no running event, builds and randomizes the reward event, and enqueues the
 * auction. A successful start resets the cooldown and the chance, and no new auction starts while
 * one is running or queued.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class PrAndMarketingManager : ManagerBehaviour<PrAndMarketingManager>, IWorldReadyListener
    {
        /// <summary>
        /// Days of cooldown set at the start of a new game; a loaded game keeps its saved cooldown
        /// instead.
        /// </summary>
        public int initialDelay = 90;
        /// <summary>
        /// Cooldown, in day ends, applied after each successful auction start.
        /// </summary>
        public int minIntervalBetweenEvents = 90;
        [Range(0f, 1f)]
        public float dailyChance = 0.02f;
        [Range(0f, 1f)]
        public float dailyChanceIncrease = 0.015f;
        [SavegameSerialized]
        private int _cooldown;
        /// <summary>
        /// Starts at 0 in a new game. With the default increase, the rolls after the initial delay
        /// therefore use 0, 0.015, 0.03 and so on, until an auction starts and sets the chance to
        /// dailyChance.
        /// </summary>
        [SavegameSerialized]
        private float _currentDailyChance;
        /// <summary>
        /// Auction definitions are reloaded from game data each time the world becomes ready and
        /// are not saved.
        /// </summary>
        private readonly List<PrAndMarketingAuctionDefinition> _auctions = new List<PrAndMarketingAuctionDefinition>();

        [ContextMenu("Force Event")]
        public void ForceEvent()
        {
            StartAuction();
        }

        /// <summary>
        /// Enables the Force Event context menu only in play mode.
        /// </summary>
        [ContextMenu("Force Event", true)]
        public bool ValidateForceEvent() => Application.isPlaying;

        /// <summary>
        /// The cooldown counts down only on days when no auction starts. From 1 it reaches 0, and
        /// the roll happens on the following day end.
        /// </summary>
        private void Tick()
        {
            if (!ShouldStartAuction())
            {
                if (_cooldown > 0)
                    _cooldown -= 1;
                return;
            }

            StartAuction();
        }

        private bool ShouldStartAuction()
        {
            if (_cooldown > 0)
                return false;
            if (IsAnyPrAndMarketingAuctionEnqueued())
                return false;

            if (Random.value < _currentDailyChance)
                return true;

            _currentDailyChance = Mathf.Clamp01(_currentDailyChance + dailyChanceIncrease);
            return false;
        }

        private bool IsAnyPrAndMarketingAuctionEnqueued()
        {
            var auctionsManager = AuctionsManager.instance;

            var currentAuction = auctionsManager.currentAuction;
            if (currentAuction != null && IsPrAndMarketingAuction(currentAuction))
                return true;

            foreach (var auction in auctionsManager.auctionQueue)
                if (IsPrAndMarketingAuction(auction))
                    return true;

            return false;
        }

        private bool IsPrAndMarketingAuction(Auction auction) => auction.definition is PrAndMarketingAuctionDefinition;

        /// <summary>
        /// The cooldown and chance reset only when an auction was actually enqueued; a null
        /// definition means one is picked at random.
        /// </summary>
        public void StartAuction(PrAndMarketingAuctionDefinition auctionDefinition = null)
        {
            if (CreateAndEnqueueAuction(auctionDefinition))
            {
                _cooldown = minIntervalBetweenEvents;
                _currentDailyChance = dailyChance;
            }
        }

        private bool CreateAndEnqueueAuction(PrAndMarketingAuctionDefinition auctionDefinition = null)
        {
            if (auctionDefinition == null)
                auctionDefinition = GetRandomAuction();
            if (auctionDefinition == null)
                return false;

            var settlement = GetRandomSettlement(auctionDefinition.filter);
            if (settlement == null)
                return false;

            var rewardEvent = new PrAndMarketingEvent(auctionDefinition.rewardEvent);
            rewardEvent.Randomize(settlement);

            var reward = new PrAndMarketingAuctionReward(settlement, rewardEvent);
            // A definition's extra info can replace the fixed starting bid.
            if (!auctionDefinition.TryGetStartingBidOverride(settlement, out var startingBid))
                startingBid = auctionDefinition.startingBid;
            var auction = new Auction(auctionDefinition, auctionDefinition.duration, startingBid, 
                auctionDefinition.bidController, reward, settlement);
            // The description is built now and cached in the event, so later calls return the same
            // text.
            auction.SetDescription(reward.rewardEvent.GetFormattedDescription(settlement));
            AuctionsManager.instance.EnqueueAuction(auction);
            return true;
        }

        private PrAndMarketingAuctionDefinition GetRandomAuction()
        {
            // Keeps only definitions whose Validate passes; removal runs backwards so RemoveAt
            // does not skip items.
            var auctions = ListPool<PrAndMarketingAuctionDefinition>.Get(_auctions);
            for (var i = auctions.Count - 1; i >= 0; i--)
            {
                if (!auctions[i].Validate())
                    auctions.RemoveAt(i);
            }

            PrAndMarketingAuctionDefinition result = null;
            if (auctions.Count > 0)
                result = auctions.RandomItem();

            ListPool<PrAndMarketingAuctionDefinition>.Return(auctions);
            return result;
        }

        /// <summary>
        /// Eligible settlements have an event source with no running event and pass the ownership
        /// filter. ONLY_OWNED keeps regions whose permit is taken, ONLY_NON_OWNED keeps the others,
        /// and NONE keeps all.
        /// </summary>
        private SettlementBase GetRandomSettlement(PrAndMarketingEventFilter filter)
        {
            var settlements = ListPool<SettlementBase>.Get(SettlementManager.instance.settlements);
            for (var i = settlements.Count - 1; i >= 0; i--)
            {
                var settlement = settlements[i];
                var eventSource = settlement.GetComponent<PrAndMarketingEventSource>();
                if (eventSource == null || eventSource.hasEvent)
                {
                    settlements.RemoveAt(i);
                    continue;
                }

                if (filter != PrAndMarketingEventFilter.NONE)
                {
                    var isCurrentlyOwned = PermitManager.instance.IsPermitTaken(settlement.region);
                    if ((isCurrentlyOwned && filter == PrAndMarketingEventFilter.ONLY_NON_OWNED) ||
                        (!isCurrentlyOwned && filter == PrAndMarketingEventFilter.ONLY_OWNED))
                    {
                        settlements.RemoveAt(i);
                    }
                }
            }

            SettlementBase result = null;
            if (settlements.Count > 0)
                result = settlements.RandomItem();

            ListPool<SettlementBase>.Return(settlements);
            return result;
        }


        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            _auctions.Clear();
            GameData.instance.GetAssets(_auctions);

            if (!isLoadedFromSavegame)
                _cooldown = initialDelay;

            TimeManager.instance.onDayEnd += OnDayEnd;
        }

        protected override void OnDestroy()
        {
            if (TimeManager.instance != null)
                TimeManager.instance.onDayEnd -= OnDayEnd;
            base.OnDestroy();
        }

        private void OnDayEnd(GameDate gd)
        {
            Tick();
        }
    }
}

/*
 * Runs auctions one at a time from a FIFO queue. Enqueuing starts an auction when nothing is
 * running. Each day end either starts the next queued auction or settles the current one once it
 * is over, and the auction's threshold event can also settle it. Starting an auction may drop game
 * speed to level 0; settling restores the earlier level unless the player changed speed meanwhile.
 * Listeners learn of starts and ends through onAuctionStarted and onAuctionEnded, and a saved
 * current auction is announced again once a loaded world is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class AuctionsManager : ManagerBehaviour<AuctionsManager>, ILateWorldReadyListener
    {
        /// <summary>
        /// Not saved itself. OnSavegameSerialize and AfterSavegameLoad move it through
        /// _savegameAuctions.
        /// </summary>
        private Queue<Auction> _auctionQueue = new Queue<Auction>();

        [SavegameSerialized]
        private Auction _currentAuction;
        public Auction currentAuction => _currentAuction;

        public Queue<Auction> auctionQueue => _auctionQueue;

        [SavegameSerialized]
        private List<Auction> _savegameAuctions = new List<Auction>();

        public Action<Auction> onAuctionEnded;

        public Action<Auction> onAuctionStarted;

        /// <summary>
        /// True only while this manager has lowered the speed. Any later speed change clears it, so
        /// the player's own choice is not overwritten when the auction ends.
        /// </summary>
        private bool restoreSpeedAfterAuction;

        private int preAuctionSpeed;

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<SpeedControls>.instance.onLevelChangeEvent += OnSpeedChange;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            // After a load, the saved current auction is announced again so that listeners such as
            // the agents rebuild their state.
            if (isLoadedFromSavegame)
            {
                if (_currentAuction != null)
                {
                    onAuctionStarted?.Invoke(_currentAuction);
                }
            }
        } 

        private void OnSpeedChange(int level)
        {
            restoreSpeedAfterAuction = false;
        }

        /// <summary>
        /// Adds an auction to the queue of auctions. 
        /// If there is no auction currently alre the new auction is the
        /// only one on the queue, this will automatically call TryStartNextAuction().
        /// Note that auctions can not be enqueued if the active region has auctions restricted.
        /// </summary>
        /// <param name="auction">An Auction to be enqueued</param>
        public void EnqueueAuction(Auction auction)
        {
            if(ManagerBehaviour<Campaign.CampaignController>.instance
                && ManagerBehaviour<Campaign.CampaignController>.instance.auctionsRestricted)
            {
                return;
            }

            // Starts at once only when this is the sole queued auction and none is running.
            // Otherwise it waits for OnDayEnd or an explicit TryStartNextAuction call.
            _auctionQueue.Enqueue(auction);
            if (_currentAuction == null && _auctionQueue.Count == 1)
            {
                TryStartNextAuction();
            }
        }

        /// <summary>
        /// A method to be called from EnqueueAuction or from the rest of game code which may attempt to
        /// start the next auction in the auction queue.
        /// This method has no effect when auctions are restricted and also on cases where the current auction
        /// is not over or if there are no auctions left to run.
        /// It is recommended to call the method instead of directly calling _auctionQueue.Dequeue().
        /// </summary>
        public void TryStartNextAuction()
        {
            if (ManagerBehaviour<Campaign.CampaignController>.instance
                && ManagerBehaviour<Campaign.CampaignController>.instance.auctionsRestricted)
            {
                return;
            }
            // A still-running auction is settled without forcing payout. It pays only if it is
            // already over; otherwise its reward is reset.
            if (currentAuction != null)
            {
                EndCurrentAuction(false);
            }

            if (_auctionQueue.Count > 0)
            {
                _currentAuction = _auctionQueue.Dequeue();
                _currentAuction.StartAuction(ManagerBehaviour<TimeManager>.instance.today);
                // Lets the auction settle itself through EndCurrentAuction as soon as its
                // threshold is reached.
                _currentAuction.onThresholdReached += EndCurrentAuction;

                // Recorded even when the speed is not lowered, so EndCurrentAuction has a value to
                // restore.
                preAuctionSpeed = ManagerBehaviour<SpeedControls>.instance.level;
                if ((ManagerBehaviour<SpeedControls>.instance.level > -1) && GameOptions.slowGameOnAuctions)
                {
                    ManagerBehaviour<SpeedControls>.instance.SetLevel(0);
                    // Set after SetLevel, so a level-change event raised by that call cannot clear
                    // the flag straight away.
                    restoreSpeedAfterAuction = true;
                }

                if(onAuctionStarted != null)
                {
                    onAuctionStarted(_currentAuction);
                }
            }
        }

        public void EndCurrentAuction(bool claimReward)
        {
            if(_currentAuction == null)
            {
                return;
            }
            else
            {
                Debug.Log("Ending current auction");
            }
            // Pays out when the auction is over or payout is forced, and only if someone bid.
            // Otherwise the reward is reset. Example: EndCurrentAuction(false) on an auction that
            // is not over and has three bids resets the reward.
            if((_currentAuction.isOver || claimReward) && _currentAuction.bids.count > 0)
            {
                var actor = _currentAuction.highestBid.bidder;
                if (actor != null)
                {
                    // The winner pays first and then claims, both through the auction's own
                    // controller and reward objects.
                    _currentAuction.bidController.Pay(_currentAuction.highestBid, _currentAuction.reward, _currentAuction.auctioner);
                    _currentAuction.reward.ClaimReward(actor);

                    ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<AuctionWonEvent>(
                        new AuctionWonEvent { actor = actor, auction = _currentAuction });
                    if (actor == Player.activeActor)
                    {
                        // currentAuction still refers to the ending auction here, because it is
                        // cleared only further down.
                        UI.TopNotificationsBar.CreateAuctionNotification(currentAuction);
                    }
                }
                else
                {
                    Debug.Log("Current auction was won by an actor that doesn't exist anymore.");
                }
            }
            else
            {
                // Lets each reward type undo or release its state; asset rewards, for example,
                // hand their buildings back to State.
                _currentAuction.reward.ResetReward();
            }
            // Listeners run before the field is cleared, so they can still read the ending auction
            // through currentAuction.
            if(onAuctionEnded != null)
            {
                onAuctionEnded(_currentAuction);
            }

            // Unsubscribing stops a later threshold event from this auction ending whichever
            // auction is current by then.
            _currentAuction.onThresholdReached -= EndCurrentAuction;
            _currentAuction = null;

            // Restores speed only if this manager lowered it, no speed change has happened since,
            // and the option is still on.
            if (restoreSpeedAfterAuction && GameOptions.slowGameOnAuctions)
            {
                ManagerBehaviour<SpeedControls>.instance.SetLevel(preAuctionSpeed);
            }
        }

        /// <summary>
        /// Forces payout to the highest bidder even when the auction is not yet over.
        /// </summary>
        public void EndCurrentAuction()
        {
            EndCurrentAuction(true);
        }

        /// <summary>
        /// Checks the running auction and every queued one for a reward that would grant permitType
        /// in region.
        /// </summary>
        public bool HasPermitAuction(Region region, PermitType permitType)
        {
            if (currentAuction != null && HasPermitReward(region, permitType, currentAuction))
            {
                return true;
            }

            foreach (Auction auction in auctionQueue)
            {
                if (HasPermitReward(region, permitType, auction))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asset rewards match on permit type and their region list. PR and marketing rewards match
        /// when the auctioneer is a settlement in that region and any effect grants the permit. Any
        /// other reward type never matches.
        /// </summary>
        private bool HasPermitReward(Region region, PermitType permitType, Auction auction)
        {
            if (auction.reward is AssetsAuctionReward assetsReward)
            {
                if (assetsReward.permitType == permitType)
                {
                    return assetsReward.regions.Contains(region);
                }

                return false;
            }

            if(auction.reward is PrAndMarketingAuctionReward prReward)
            {
                return (auction.auctioner as Settlement)?.region == region
                    && prReward.rewardEvent.effects.Any(effect => (effect.type as GrantPermitPrAndMarketingEventEffectType)?.permit == permitType);
            }

            return false;
        }

        /// <summary>
        /// With no auction running it tries to start one, so queued auctions that did not start on
        /// enqueue begin here. Otherwise the running auction is settled with payout once it is
        /// over.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            if(currentAuction == null)
            {
                TryStartNextAuction();
                return;
            }

            if (_currentAuction.isOver)
            {
                EndCurrentAuction(true);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The other managers may already be destroyed, so each unsubscription first checks
            // that the instance still exists.
            if (ManagerBehaviour<TimeManager>.instance)
			    ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            if(ManagerBehaviour<SpeedControls>.instance)
                ManagerBehaviour<SpeedControls>.instance.onLevelChangeEvent -= OnSpeedChange;
        }

        /// <summary>
        /// Copies the queue, in order, into the saved list.
        /// </summary>
        public virtual void OnSavegameSerialize()
        {
            _savegameAuctions = new List<Auction>(_auctionQueue);
        }

        /// <summary>
        /// Rebuilds the queue from the saved list in the same order.
        /// </summary>
        public virtual void AfterSavegameLoad()
        {
            _auctionQueue = new Queue<Auction>(_savegameAuctions);
        }
    }
}

/*
 * Keeps at most one region purchase offer made to this actor. HandleOffer prices the region
 * through CompanyStats with the RegionPurchaseAgent multiplier, stores the offer with a countdown
 * and raises a new-offer event. Accepting or rejecting forwards to the offer, raises the matching
 * event and clears it. The TimeManager day-end subscription, added on actor awake and removed on
 * destroy, counts the offer down and rejects it at zero. The pending offer is a savegame field.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class LocalPlayerPurchaseOfferAgent : ActorComponent
    {
        /// <summary>
        /// Passed into each new offer as its countdown when it is created.
        /// </summary>
        public int autoRejectAfterDays = 30;
        [SavegameSerialized] private RegionPurchaseOffer _currentOffer;
        public RegionPurchaseOffer currentOffer => _currentOffer;

        public bool HasOffer()
        {
            return _currentOffer != null;
        }

        public void HandleOffer(Region region, IActor offeringActor)
        {
            // A second offer while one is pending is logged and dropped, not queued.
            if (HasOffer())
            {
                Debug.LogError("There is already an active offer!");
                return;
            }

            RegionPurchaseAgent purchaseAgent = actor.Get<RegionPurchaseAgent>();
            int price = actor.Get<CompanyStats>().ComputeRegionValue(region, purchaseAgent.assetsValueMultiplier);
            _currentOffer = new RegionPurchaseOffer(region, offeringActor, price, autoRejectAfterDays);
            RegionPurchaseOfferEvent.New(_currentOffer);
        }

        /// <summary>
        /// Debug action from the component's context menu: picks a random AI player and the first
        /// region whose permit the human player holds, skipping the region of the human HQ.
        /// </summary>
        [ContextMenu("Force Offer")]
        public void DebugForceRandomOffer()
        {
            ReadOnlyList<AiPlayer> aiPlayers = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers;
            if (aiPlayers.count == 0)
            {
                Debug.LogError("No AI players on the map!");
                return;
            }

            AiPlayer offerer = aiPlayers[Random.Range(0, aiPlayers.count)];
            
            Region regionToPurchase = null;
            foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region) != Player.humanPlayer)
                {
                    continue;
                }
                
                if (region == Player.humanPlayer.hq.region)
                {
                    continue;
                }
                
                regionToPurchase = region;
                break;
            }
            
            if (regionToPurchase == null)
            {
                Debug.LogError("No player region to purchase!");
                return;
            }
            
            HandleOffer(regionToPurchase, offerer);
        }

        public void AcceptCurrentOffer()
        {
            if (!HasOffer())
            {
                Debug.LogError("There is no offer to accept!");
                return;
            }

            // The offer is cleared only after Accept and the event, so handlers of the event still
            // see it as currentOffer.
            _currentOffer.Accept(actor);
            RegionPurchaseOfferEvent.Accepted(_currentOffer);
            _currentOffer = null;
        }

        public void RejectCurrentOffer()
        {
            if (!HasOffer())
            {
                Debug.LogError("There is no offer to reject!");
                return;
            }

            _currentOffer.Reject(actor);
            RegionPurchaseOfferEvent.Rejected(_currentOffer);
            _currentOffer = null;
        }

        private void OnDayEnd(GameDate gd)
        {
            TickOffer();
        }

        private void TickOffer()
        {
            if (!HasOffer())
            {
                return;
            }

            if (_currentOffer.remainingDays > 0)
            {
                // Decrements first and rejects on reaching 0, so a 30-day offer is rejected at the
                // 30th day end; an offer with 0 or fewer days is never counted down or
                // auto-rejected.
                if (--_currentOffer.remainingDays == 0)
                {
                    RejectCurrentOffer();
                }
            }
        }

        #region ActorComponent
        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);

            // Each awake adds the handler once; OnDestroy removes it, checking first that
            // TimeManager still exists.
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }
        #endregion

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }
    }
}

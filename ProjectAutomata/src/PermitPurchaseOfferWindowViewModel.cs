/*
 * Backs the UI window for a pending offer to buy a region permit from the local human player.
 * Every property reads the current offer live from the human player's
 * LocalPlayerPurchaseOfferAgent, and the null-conditionals turn a missing offer into null names
 * and zero amounts. The window is shown when a RegionPurchaseOfferEvent with state NEW arrives and
 * hidden for any other state. The receiver is registered once the world is ready and removed on
 * destroy, and Accept and Reject forward to the active actor's agent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class PermitPurchaseOfferWindowViewModel : MonoBehaviour, IWorldReadyListener
    {
        public RegionPurchaseOffer offer => Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>().currentOffer;
        public IActor offeringActor => offer?.offeringActor;
        public string offeringActorName => offeringActor?.actorName;
        public int offeredAmount => offer?.offeredAmount ?? 0;
        /// <summary>
        /// With no offer, this formats 0.
        /// </summary>
        public string offeredAmountCurrencyString => Currency.ToString(offeredAmount);
        public int remainingDays => offer?.remainingDays ?? 0;
        public Region region => offer?.region;
        public string regionName => region?.regionName;
        public bool hasOffer => offer != null;
        public bool isOpen => gameObject.activeSelf;
        /// <summary>
        /// True when an offer is pending but the window is hidden, for example after Close without
        /// an answer.
        /// </summary>
        public bool hasOfferAndIsClosed => hasOffer && !isOpen;

        public void SetVisiblity(bool visible)
        {
            gameObject.SetActive(visible);
        }
        
        public void Open() => SetVisiblity(true);
        public void Close() => SetVisiblity(false);

        public void AcceptOffer()
        {
            Player.activeActor.Get<LocalPlayerPurchaseOfferAgent>().AcceptCurrentOffer();
        }

        public void RejectOffer()
        {
            Player.activeActor.Get<LocalPlayerPurchaseOfferAgent>().RejectCurrentOffer();
        }

        private void OnCurrentOfferChanged(RegionPurchaseOfferEvent e)
        {
            // Any state other than NEW, such as ACCEPTED or REJECTED, hides the window.
            SetVisiblity(e.state == RegionPurchaseOfferState.NEW);
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<RegionPurchaseOfferEvent>(this, OnCurrentOfferChanged);
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<EventDispatcher>.instance != null)
            {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<RegionPurchaseOfferEvent>(this);
            }
        }
    }
}

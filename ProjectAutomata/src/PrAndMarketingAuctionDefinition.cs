/*
 * An auction asset whose prize is a PR and marketing event. Starting bid overrides and validity
 * are delegated to that reward event. Force lets a designer start the auction from the editor
 * context menu during play.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Auction")]
    public class PrAndMarketingAuctionDefinition : AuctionDefinition
    {
        public PrAndMarketingEventFilter filter;
        [GameDataObjectProperty(typeof(PrAndMarketingEventDefinition))]
        public PrAndMarketingEventDefinition rewardEvent;
        /// <summary>
        /// The auctioneer is shown when at least one reward effect is local. If every effect is
        /// global, or there are no effects, it is hidden.
        /// </summary>
        public override bool showAuctioneer { get => rewardEvent.effects.Any(e => !e.type.isGlobal); }

        public bool TryGetStartingBidOverride(SettlementBase settlement, out float startingBid)
        {
            return rewardEvent.TryGetStartingBidOverride(settlement, out startingBid);
        }

        public bool Validate()
        {
            return rewardEvent.Validate();
        }

        [ContextMenu("Force")]
        public void Force()
        {
            ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(this);
        }

        /// <summary>
        /// Validator for the Force menu item; the item is enabled only in play mode.
        /// </summary>
        [ContextMenu("Force", true)]
        private bool ForceValidate()
        {
            return Application.isPlaying;
        }
    }
}

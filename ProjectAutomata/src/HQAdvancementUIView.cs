/*
 * Keeps a list of views for the settlements whose advancement is in progress and whose region the
 * active player holds a permit for. Enabling clears the list, subscribes to every settlement's
 * advancement-update event and creates views for the settlements that qualify; disabling
 * unsubscribes. Each update event reconciles the list for that one advancement only. A nested view
 * copies the settlement name and next tier name once and keeps an expand/collapse flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class HQAdvancementUIView : BuildingPanelModuleViewModel {
        public bool hasAdvancements {
            get {
                return advancementViews.Count > 0;
            }
        }
        /// <summary>
        /// Rebuilt on each enable and kept in step by UpdateViews.
        /// </summary>
        public List<AdvancementUIVIew> advancementViews = new List<AdvancementUIVIew>();

        private void OnEnable() {
            // OnEnable re-adds views, so clearing first stops a second enable from duplicating
            // them.
            advancementViews.Clear();
            foreach (SettlementBase s in SettlementManager.instance.settlements) {
                // Every settlement is subscribed, not only advancing ones, so one that starts
                // advancing later gets its view through UpdateViews.
                s.advancement.onAdvancementUpdated += UpdateViews;
                if (s.advancement.isAdvancing && PermitManager.instance.OwnsPermitForRegion(Player.activeActor, s.region)) {
                    AdvancementUIVIew v = new AdvancementUIVIew(s);
                    advancementViews.Add(v);
                }
            }
        }
        private void OnDisable() {
            // Unsubscribing is skipped when the manager instance tests false.
            if(SettlementManager.instance) {
                foreach (SettlementBase s in SettlementManager.instance.settlements) {
                    s.advancement.onAdvancementUpdated -= UpdateViews;
                }
            }
        }
        /// <summary>
        /// Keeps at most one view per advancement: a view is removed when advancing stops and added
        /// when it starts, again only with a permit; a view drops the contracts that are done.
        /// </summary>
        private void UpdateViews(SettlementAdvancement advancement) {
            // Null when no view exists yet for this advancement.
            AdvancementUIVIew view = advancementViews.Find(v => v.advancement == advancement);
            // Expired contract views are pruned before the add or remove decision.
            view?.contractViews.RemoveAll(c => c.expired);
            if(!advancement.isAdvancing && view != null) {
                advancementViews.Remove(view);
            } else if(advancement.isAdvancing && view == null && PermitManager.instance.OwnsPermitForRegion(Player.activeActor, advancement.settlement.region) ) {
                advancementViews.Add(new AdvancementUIVIew(advancement.settlement));
            }
        }
        [Serializable]
        public class AdvancementUIVIew {
            /// <summary>
            /// Set only in the constructor, so later tier changes don't update them.
            /// </summary>
            public string settlementName { get; private set; }
            public string nextTierName { get; private set; }

            /// <summary>
            /// Reads the advancement's live contract list, not contractViews.
            /// </summary>
            public bool hasContracts {
                get {
                    return _advancement.contracts.Count > 0;
                }
            }

            public bool maximized {
                get {
                    return _maximized;
                }
            }

            /// <summary>
            /// Views start expanded.
            /// </summary>
            private bool _maximized = true;

            public List<ContractUIView> contractViews = new List<ContractUIView>();

            public AdvancementUIVIew(SettlementBase settlement) {
                _advancement = settlement.advancement;
                settlementName = settlement.settlementName;
                // Needs a settlement whose tier has a next tier.
                nextTierName = settlement.tier.nextTier.tierName;
                // A contract that is done leaves the views (UpdateViews).
                foreach (AdvancementContract c in _advancement.contracts) {
                    contractViews.Add(new ContractUIView(c));
                }
            }

            public void ToggleMaximized() {
                _maximized = !_maximized;
            }

            public SettlementAdvancement advancement {
                get {
                    return _advancement;
                }
            }

            private SettlementAdvancement _advancement;
        }
    }
}

/*
 * Keeps two lists of contract views for the active player: regular contracts and settlement
 * advancement contracts. Nothing is listed until SettlementManager reports its initial build. That
 * handler subscribes to contract acceptance and to every settlement's advancement updates, and
 * seeds both lists from the current state. Advancement updates rebuild one settlement's
 * advancement entries, while Update prunes regular contracts every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class MainContractsUIView : MonoBehaviour
    {
        public List<ContractUIView> regularContracts = new List<ContractUIView>();

        public List<ContractUIView> advancementContracts = new List<ContractUIView>();

        public List<SettlementAdvancement> advancingSettlements = new List<SettlementAdvancement>();

        void SettlementsInitialized(bool isFromSave)
        {
            // AddContract is both this handler and the seeding path, and it drops contracts not
            // accepted by the active player.
            Player.activeActor.contracts.contractAccepted += AddContract;
            foreach (SettlementBase s in SettlementManager.instance.settlements) {
                s.advancement.onAdvancementUpdated += AdvancementUpdated;
                // Only a settlement's current contract is seeded here.
                if(s.contracts.hasContract) {
                    var contract = s.contracts.currentContract;
                    AddContract(contract);
                }
                // Runs for every settlement; one with no active contracts simply adds nothing.
                UpdateAdvancementContracts(s.advancement);
            }
        }

        void AdvancementUpdated(ProjectAutomata.SettlementAdvancement advancement)
        {
            UpdateAdvancementContracts(advancement);
        }

        /// <summary>
        /// Rebuilds rather than diffs: the settlement's entries are removed, then its active
        /// contracts are re-added, so repeated updates never duplicate. Example: 3 contracts, 2
        /// active and accepted by the player, gives exactly 2 entries after each call.
        /// </summary>
        void UpdateAdvancementContracts(ProjectAutomata.SettlementAdvancement advancement)
        {
            // remove from advancingSettlements list 
            advancingSettlements.RemoveAll(sa => sa.settlementName == advancement.settlement.settlementName);
            // remove from advancementContracts 
            advancementContracts.RemoveAll(c => c.baseContract.issuer.Equals(advancement.settlement));
            // re add all active advancement contracts
            foreach (AdvancementContract c in advancement.contracts) {
                if (c.active) {
                    AddContract(c);
                }
            }
        }

        void ContractAccepted(Contract contract)
        {
            AddContract(contract);
        }

        /// <summary>
        /// Inside this class the name refers to this nested type, so the handlers above spell out
        /// ProjectAutomata.SettlementAdvancement for the settlement's advancement.
        /// </summary>
        [System.Serializable]
        public class SettlementAdvancement
        {
            public string settlementName;
            public TownCenter townCenter;

            public void OpenBuildingPanelOnClick()
            {
                townCenter.OpenBuildingPanelAdvancementTab();
            }
        }

        /// <summary>
        /// Both format strings are passed to the constructor of each MainUIContractUIView.
        /// </summary>
        [HeaderAttribute("Localized Text")]
        [TextAreaAttribute]
        public string offerText = "Offer: deliver {0} to {1}";

        [TextAreaAttribute]
        public string progressText = "{0}/{1} delivered";

        void AddContract(Contract contract)
        {
            // Reference comparison: contracts that are unaccepted or accepted by another actor are
            // not listed.
            if(contract.acceptedActor != Player.activeActor) {
                return;
            }
            MainUIContractUIView v = new MainUIContractUIView(progressText, offerText, contract);
            // Routed by runtime type, which also decides which pruning path the entry follows
            // later.
            if (contract is AdvancementContract) {
                advancementContracts.Add(v);
            } else {
                regularContracts.Add(v);
            }
        }

        void Start()
        {
            // The lists stay empty until the settlements' initial build completes.
            SettlementManager.instance.initialBuildCompleted += SettlementsInitialized;
        }
        void OnDestroy()
        {
            if (SettlementManager.instance) {
                SettlementManager.instance.initialBuildCompleted -= SettlementsInitialized;
            }
        }

        void Update()
        {
            // Drops regular contracts that expired, or that are active but accepted by an actor
            // other than the active player. Advancement entries are refreshed only on advancement
            // updates.
            regularContracts.RemoveAll(c => c.expired || (c.active && !Player.activeActor.Equals(c.baseContract.acceptedActor)));
        }
    }
}

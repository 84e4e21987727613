/*
 * Exposes, for slider bindings, which of six efficiency indexes the active player has selected and
 * which of them are unlocked. It also passes a slider choice to that player's research state once
 * the index is confirmed as unlocked. Every property re-reads the state through Player.activeActor
 * on each access, so nothing is cached here.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class ResearchEfficiencySliderViewModel : MonoBehaviour {
        private TechTreeAgentResearchState PlayerTechTreeAgentResearchState => Player.activeActor.techTree.research;

        public bool value1 => PlayerTechTreeAgentResearchState.efficiencyIndex == 0;
        public bool value2 => PlayerTechTreeAgentResearchState.efficiencyIndex == 1;
        public bool value3 => PlayerTechTreeAgentResearchState.efficiencyIndex == 2;
        public bool value4 => PlayerTechTreeAgentResearchState.efficiencyIndex == 3;
        public bool value5 => PlayerTechTreeAgentResearchState.efficiencyIndex == 4;
        public bool value6 => PlayerTechTreeAgentResearchState.efficiencyIndex == 5;

        public bool value1Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(0);
        public bool value2Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(1);
        public bool value3Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(2);
        public bool value4Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(3);
        public bool value5Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(4);
        public bool value6Unlocked => PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(5);

        public void SetEfficiency(int efficiencyIndex) {
            // A locked index is ignored without feedback. CanSetEfficiencyIndex also treats an
            // index with no configured unlock as available, so such an index is always accepted.
            if (!PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(efficiencyIndex)) return;
            PlayerTechTreeAgentResearchState.SetEfficiency(efficiencyIndex);
        }
    }
}

/*
 * Objective asset that asks for an amount of research among unlocks chosen by tier, tech tree or
 * explicit list. FilterUnlock decides whether a single unlock counts, and Description shows the
 * amount and the target name. IsEverythingUnlockedAlready walks every TechTreeUnlock asset to
 * check whether the agent already has every unlock the filter accepts.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Project Automata/Research World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class ResearchDynamicEventObjective : DynamicEventObjective {
        [TextArea]
        public string descriptionText;

        [Serializable]
        public class ObjectiveResearchTarget {
            public string targetName;
            public int amount;
            [GameDataObjectProperty(typeof(TechTreeUnlock))]
            public TechTreeUnlock[] fromUnlocks;
            [GameDataObjectProperty(typeof(TechTree))]
            public TechTree[] fromTechTrees;
            public int[] fromTiers;

            /// <summary>
            /// One criterion is enough: a matching tier, any of the unlock's trees listed in
            /// fromTechTrees, or the unlock itself listed in fromUnlocks. fromTiers is iterated
            /// without a null check, so it must be set; an empty array matches no tier.
            /// </summary>
            public bool FilterUnlock(TechTreeUnlock unlock) {
                foreach (var tier in fromTiers) {
                    if (unlock.tier == tier)
                        return true;
                }
                if (fromTechTrees != null) {
                    foreach (var unlockTree in unlock.trees) {
                        if (Utils.ArrayContains(fromTechTrees, unlockTree.tree))
                            return true;
                    }
                }
                if (fromUnlocks != null) {
                    return Utils.ArrayContains(fromUnlocks, unlock);
                }

                return false;
            }
        }

        public ObjectiveResearchTarget target;

        private const string RESEARCH_FORMAT_PARAM = "%r"; 

        public override string Description(DynamicWorldEvent dynamicEvent) {
            // Example: amount 3 and targetName "Upgrades" turn %r into "3 Upgrades".
            return descriptionText.Replace(RESEARCH_FORMAT_PARAM, $"{target.amount} {target.targetName}");
        }

        public bool IsEverythingUnlockedAlready(ITechTreeAgent agent) {
            var requestedTechs = GameData.instance.GetAssets<TechTreeUnlock>();
            foreach (TechTreeUnlock techTreeUnlock in requestedTechs) {
                if (target.FilterUnlock(techTreeUnlock) && !agent.IsUnlocked(techTreeUnlock)) {
                    // The pooled list is returned to ListPool on both exits and must not be used
                    // after that.
                    ListPool<TechTreeUnlock>.Return(requestedTechs);
                    return false;
                }
            }
            
            ListPool<TechTreeUnlock>.Return(requestedTechs);
            return true;
        }
    }
}

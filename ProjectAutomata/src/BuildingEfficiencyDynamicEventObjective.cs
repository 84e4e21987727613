/*
 * Defines an objective asset that is met when a building's efficiency reaches a set value or moves
 * by a set amount from where it started. TargetFullfilled compares the current efficiency with the
 * efficiency recorded earlier, and the target type picks the test. Description fills the authored
 * text with the region's settlement name and the name of the prefab chosen by the event's checker.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Project Automata/Building Efficiency World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class BuildingEfficiencyDynamicEventObjective : DynamicEventObjective {
        [TextArea]
        public string descriptionText;
        
        [Serializable]
        public class ObjectiveBuildingTarget {
            public string name;
            public WorldEventBuildingFilter buildingFilter;
        }

        [GameDataObjectProperty(typeof(Building))]
        public Building[] possiblePrefabs;
        
        [Serializable]
        public class ObjectiveEfficiencyTarget {
            public float target;
            [Serializable]
            public enum EfficiencyTargetType {
                ABSOLUTE, RELATIVE
            }
            public EfficiencyTargetType targetType;
        }

        public ObjectiveEfficiencyTarget efficiencyTarget;

        private const string SETTLEMENT_FORMAT_PARAM = "%s"; 
        private const string BUILDINGS_FORMAT_PARAM = "%b"; 

        /// <summary>
        /// ABSOLUTE passes only when the two values are approximately equal. RELATIVE example:
        /// target -0.2, original 1.0, current 0.75 gives a change of -0.25. Its size 0.25 is at
        /// least 0.2 and both signs are negative, so the result is true; a rise of the same size
        /// fails the sign check.
        /// </summary>
        public bool TargetFullfilled(BuildingEfficiency buildingEfficiency, float originalEfficiency) {
            if (efficiencyTarget.targetType == ObjectiveEfficiencyTarget.EfficiencyTargetType.ABSOLUTE) {
                return Mathf.Approximately(buildingEfficiency.efficiency, efficiencyTarget.target);
            } 
            if (efficiencyTarget.targetType == ObjectiveEfficiencyTarget.EfficiencyTargetType.RELATIVE) {
                float change = buildingEfficiency.efficiency - originalEfficiency;
                return Mathf.Abs(change) >= Mathf.Abs(efficiencyTarget.target) 
                       && Mathf.Sign(change) == Mathf.Sign(efficiencyTarget.target);
            }

            return false;
        }

        public override string Description(DynamicWorldEvent dynamicEvent) {
            // The cast result is used without a null check, so the event's objective checker has
            // to be a WorldEventObjectiveCheckerBuildingEfficiency.
            var checker = dynamicEvent.objectiveChecker as WorldEventObjectiveCheckerBuildingEfficiency;
            return descriptionText.Replace(SETTLEMENT_FORMAT_PARAM, dynamicEvent.region.settlement.settlementName)
                .Replace(BUILDINGS_FORMAT_PARAM, checker.SelectedPrefab(dynamicEvent).buildingName);
        }
    }
}

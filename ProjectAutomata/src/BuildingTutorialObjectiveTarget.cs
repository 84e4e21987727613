/*
 * Restricts a click target to a building owned by the settlement named in settlementName, after
 * the base checks. A missing Building component or an owner that is not a settlement rejects it.
 */
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class BuildingTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        /// <summary>
        /// Loads values stored under the key cityName into this field.
        /// </summary>
        [FormerlySerializedAs("cityName")]
        public string settlementName;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            var building = GetComponent<Building>();
            if (!building)
                return false;

            // The as cast yields null for any owner that is not a Settlement, and the next check
            // then rejects it.
            var settlement = building.buildingOwner as Settlement;
            if (!settlement || settlement.settlementName != settlementName)
                return false;

            return true;
        }
    }
}

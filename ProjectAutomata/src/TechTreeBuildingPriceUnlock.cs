/*
 * An unlock asset that, when applied, sets a reduced price override on each listed building
 * through the unlocking agent.
 */
using UnityEngine;

namespace ProjectAutomata
{
    // Responsible for lowering the base price of a building
    [CreateAssetMenu(fileName = "New Building Price Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Building Price Unlock")]
    public class TechTreeBuildingPriceUnlock : TechTreeUnlock
    {
        [Header("Unlock")]
        [GameDataObjectProperty(typeof(Building))]
        public Building[] buildings;

        public float percentage;
        
        public override void Unlock(TechTreeAgent unlocker)
        {
            foreach (Building building in buildings)
            {
                // percentage is a fraction of baseCost, so 1000 with 0.25 gives 750. It is
                // computed from baseCost each time, so applying it again does not compound.
                unlocker.SetBuildingPriceOverride(building, building.baseCost - building.baseCost * percentage);
            }
        }
    }
}

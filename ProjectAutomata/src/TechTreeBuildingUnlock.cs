/*
 * Unlocks one chosen building, every building asset whose category matches, or both, depending on
 * which fields are set.
 */
using UnityEngine;

namespace ProjectAutomata
{
    // Responsible for unlocking a building
    [CreateAssetMenu(fileName = "New Building Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Building Unlock")]
    public class TechTreeBuildingUnlock : TechTreeUnlock
    {
        [Header("Unlock")]
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty]
        public BuildingCategory category;

        public override void Unlock(TechTreeAgent unlocker)
        {
            // Null or destroyed references count as unset here through UnityEngine.Object's bool
            // conversion.
            if (building)
            {
                unlocker.UnlockBuilding(building);
            }

            if (category)
            {
                // Scans all building assets, so a building that is also the directly chosen one
                // gets UnlockBuilding a second time.
                foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
                {
                    if (building.category.IsInCategory(category))
                    {
                        unlocker.UnlockBuilding(building);
                    }
                }
            }
        }
    }
}

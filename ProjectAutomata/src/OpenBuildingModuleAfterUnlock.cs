/*
 * Adds to the building-module filter. After the base checks pass, efficiencyUnlocks also requires
 * the building to have a BuildingEfficiency component with an unlock the local player has
 * researched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user opens a tab.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Building Module After Unlock")]
    public class OpenBuildingModuleAfterUnlock : OpenBuildingModuleCondition
    {
        public bool efficiencyUnlocks;

        protected override bool Handle(BuildingModuleOpenEvent e, IDictionary<string, object> arguments)
        {
            if (!base.Handle(e, arguments))
            {
                return false;
            }

            if (efficiencyUnlocks)
            {
                var efficiency = e.buildingPanel.building.GetComponent<BuildingEfficiency>();
                if (!efficiency)
                {
                    return false;
                }

                // The check fails only when every listed unlock is still locked. For example, two
                // unlocks with one researched pass.
                if (Utils.All(efficiency.unlocks, u => !Player.activeActor.techTree.IsUnlocked(u)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}

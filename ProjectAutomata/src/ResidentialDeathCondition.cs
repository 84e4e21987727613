using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when a residential building in an owned region starts dying.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Residential Death")]
    public class ResidentialDeathCondition : HelpCondition<ResidentialBuildingDeathEvent>
    {
        public bool humanOwnedRegionOnly;

        /// <summary>
        /// Either way the region must have a permit taken; with the flag set, the active player
        /// must be the one holding it.
        /// </summary>
        protected override bool Handle(ResidentialBuildingDeathEvent e, IDictionary<string, object> arguments)
        {
            if (humanOwnedRegionOnly)
                return ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.activeActor, e.building.region);

            return ManagerBehaviour<PermitManager>.instance.IsPermitTaken(e.building.region);
        }
    }
}

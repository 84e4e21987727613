/*
 * Passes settlement advancement-stage events. They can be limited to started stages and to regions
 * where the local player holds a permit. In every case some actor must hold the region's permit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when settlements grow.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Settlement Advancement")]
    public class SettlementGrowthCondition : HelpCondition<SettlementAdvancementStageStartEvent>
    {
        public bool startedOnly;
        public bool playerOwnedRegion;

        protected override bool Handle(SettlementAdvancementStageStartEvent e, IDictionary<string, object> arguments)
        {
            if (startedOnly && !e.started)
            {
                return false;
            }

            if (playerOwnedRegion && !ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.activeActor, e.settlement.region))
            {
                return false;
            }

            // Applies even with both flags off, so settlements in regions with no permit taken
            // never pass.
            return ManagerBehaviour<PermitManager>.instance.IsPermitTaken(e.settlement.region);
        }
    }
}

/*
 * Passes mining events only when the owner is the local player's actor. With onlyDepleted, the
 * node's resourceAmount must also be zero or below.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user starts harvesting resource node.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Harvest Resource")]
    public class HarvestingResourceNodeCondition : HelpCondition<MineResourceEvent>
    {
        public bool onlyDepleted;

        protected override bool Handle(MineResourceEvent e, IDictionary<string, object> arguments)
        {
            // An event from any other owner fails even without onlyDepleted. A node with 5 units
            // left fails only under onlyDepleted.
            if (e.owner != Player.activeActor || (onlyDepleted && e.resourceNode.resourceAmount > 0))
                return false;

            return true;
        }
    }
}

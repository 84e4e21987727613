/*
 * Passes the local player's research starts for the listed unlocks, or any unlock when the list is
 * null or empty. With queuedOnly, events flagged unlockedFromPoints are rejected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user starts researching an unlock.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Research Start")]
    public class ResearchStartCondition : HelpCondition<LocalPlayerResearchStartEvent>
    {
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] unlocks;

        public bool queuedOnly;

        protected override bool Handle(LocalPlayerResearchStartEvent e, IDictionary<string, object> arguments)
        {
            // ArrayContains is called only after the null and length checks, so an unset list
            // never reaches it.
            if (unlocks != null && unlocks.Length > 0 && !Utils.ArrayContains(unlocks, e.unlock))
            {
                return false;
            }

            if (queuedOnly && e.unlockedFromPoints)
            {
                return false;
            }

            return true;
        }
    }
}

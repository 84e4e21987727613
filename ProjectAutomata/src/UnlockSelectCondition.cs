/*
 * Passes clicks on tech tree unlocks in the configured list, or any unlock when the list is null
 * or empty. With lockedOnly, an unlock the local player has already unlocked fails.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user clicks on an unlock.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Unlock Select")]
    public class UnlockSelectCondition : HelpCondition<UnlockSelectEvent>
    {
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] unlocks;

        public bool lockedOnly;

        protected override bool Handle(UnlockSelectEvent e, IDictionary<string, object> arguments)
        {
            if (unlocks != null && unlocks.Length > 0 && !Utils.ArrayContains(unlocks, e.unlock))
            {
                return false;
            }

            if (lockedOnly && Player.activeActor.techTree.IsUnlocked(e.unlock))
            {
                return false;
            }

            return true;
        }
    }
}

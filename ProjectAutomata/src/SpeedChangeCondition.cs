/*
 * Passes speed-change events only when the event marks the change as made by the user.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when speed changes.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Speed Change")]
    public class SpeedChangeCondition : HelpCondition<SpeedChangeEvent>
    {
        protected override bool Handle(SpeedChangeEvent e, IDictionary<string, object> arguments)
        {
            if (!e.userChanged)
            {
                return false;
            }

            return true;
        }
    }
}

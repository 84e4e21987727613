/*
 * Passes every dispatch toggle event. Only HelpManager's CanShow and dismissal checks limit when
 * its help appears.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when dispatch changes
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Toggle Dispatch")]
    public class ToggleDispatchCondition : HelpCondition<ToggleDispatchEvent>
    {
        protected override bool Handle(ToggleDispatchEvent e, IDictionary<string, object> arguments)
        {
            return true;
        }
    }
}

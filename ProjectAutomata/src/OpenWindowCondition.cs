/*
 * Passes window openings whose controller object name equals windowName, compared ordinally. A
 * null or empty windowName matches every window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user opens a window.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Window")]
    public class OpenWindowCondition : HelpCondition<UIOpenedEvent>
    {
        [NonLocalizedField]
        public string windowName;

        protected override bool Handle(UIOpenedEvent e, IDictionary<string, object> arguments)
        {
            if (!string.IsNullOrEmpty(windowName) && e.windowController.name != windowName)
            {
                return false;
            }

            return true;
        }
    }
}

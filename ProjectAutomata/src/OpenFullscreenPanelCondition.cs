/*
 * Passes fullscreen panel openings whose panel GameObject name equals panelName exactly. A null or
 * empty panelName matches every panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user opens a fullscreen panel.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Fullscreen Panel")]
    public class OpenFullscreenPanelCondition : HelpCondition<FullscreenPanelOpenEvent>
    {
        [NonLocalizedField]
        public string panelName;

        protected override bool Handle(FullscreenPanelOpenEvent e, IDictionary<string, object> arguments)
        {
            // String inequality in C# is ordinal and case-sensitive, so "Map" does not match
            // "map".
            if (!string.IsNullOrEmpty(panelName) && e.panelGameObject.name != panelName)
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Sets up one option row of an efficiency dropdown at Start. The row's toggle and visual
 * controller are enabled only when the building's efficiency allows the modifier at this row's
 * position, and the text is tinted with disabledColor.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class EfficiencyDropdownItem : MonoBehaviour
    {
        public Toggle toggle;
        public BuildingAnalysisView analysisView;
        public TMP_Dropdown dropdown;
        public TextMeshProUGUI text;
        public VisualController visualController;

        public Color disabledColor;

        private void Start()
        {
            // One is subtracted from the sibling index, so the row at sibling position 1 maps to
            // modifier 0.
            var index = transform.GetSiblingIndex() - 1;
            toggle.interactable = analysisView.efficiency.CanSetEfficiencyModifier(index);
            visualController.enabled = toggle.interactable;
            text.color = disabledColor;
        }
    }
}

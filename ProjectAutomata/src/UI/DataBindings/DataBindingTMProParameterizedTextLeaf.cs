/*
 * Writes the parameterized text produced by the base class into a TextMeshProUGUI.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/TMP Parameterized Text Leaf")]
    public class DataBindingTMProParameterizedTextLeaf : DataBindingParameterizedTextLeafBase<TextMeshProUGUI> {
        protected override void SetText(string text) {
            this.text.text = text;
        }
    }
}

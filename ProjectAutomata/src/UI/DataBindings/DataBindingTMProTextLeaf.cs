/*
 * Writes the base class's formatted bound value into a TextMeshProUGUI.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/TMPro Text Leaf")]
    public class DataBindingTMProTextLeaf : DataBindingTextLeafBase<TextMeshProUGUI> {
        protected override void SetText(string text) {
            this.text.text = text;
        }
    }
}

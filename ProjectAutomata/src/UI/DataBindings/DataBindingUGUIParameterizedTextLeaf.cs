/*
 * Writes the parameterized text produced by the base class into a UGUI Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/UGUI Parameterized Text Leaf")]
    public class DataBindingUGUIParameterizedTextLeaf : DataBindingParameterizedTextLeafBase<Text> {
        protected override void SetText(string text) {
            this.text.text = text;
        }
    }
}

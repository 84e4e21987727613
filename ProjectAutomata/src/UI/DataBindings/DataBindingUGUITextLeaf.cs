/*
 * Writes the base class's formatted bound value into a UGUI Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/UGUI Text Leaf")]
    public class DataBindingUGUITextLeaf : DataBindingTextLeafBase<Text> {
        protected override void SetText(string text) {
            this.text.text = text;
        }
    }
}

/*
 * Writes bound text into a TMP_InputField, skipping updates while it has focus, and can write
 * typed text back to the bound member.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/TMPro Input Leaf")]
    public class DataBindingTMProTextInputLeaf : DataBindingTextLeafBase<TMP_InputField> {
        protected override void SetText(string text) {
            if(!this.text.isFocused)
                this.text.text = text;
        }

        public void RewriteTargetFieldValueWithCurrentText() {
            targetField.SetValue(dataBinding.cachedObject, this.text.text);
        }
    }
}

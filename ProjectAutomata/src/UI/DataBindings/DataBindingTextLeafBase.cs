/*
 * Formats the bound value as text, then applies a fallback for empty text, a prefix and suffix,
 * and optional upper case before calling the subclass's SetText. Numbers are either grouped or
 * rounded, and other values use ToString.
 */
using System;
using UnityEngine;

namespace UI.DataBindings {
    public abstract class DataBindingTextLeafBase<TText> : DataBindingLeaf {
        public string showTextOnEmpty;
        public string preConcatText;
        public string postConcatText;
        public bool allCaps;
        public bool cutDecimalsOnNumerics;
        
        public TText text;

        protected abstract void SetText(string text);

        public void OnValidate() {
            if(text == null) text = GetComponent<TText>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;

            var str = "";
            if(cachedObject != null) {
                if(typeof(float) == targetType) {
                    // For example, 1234.56 gives "1,234.56" with "n" under a comma-grouping
                    // culture, or "1235" with "0.".
                    str = string.Format(cutDecimalsOnNumerics ? "{0:0.}" : "{0:n}", ((float)cachedObject));
                } else if(typeof(double) == targetType) {
                    str = string.Format(cutDecimalsOnNumerics ? "{0:0.}" : "{0:n}", ((double)cachedObject));
                } else {
                    str = cachedObject.ToString();
                }
            }

            // The fallback is applied before the prefix and suffix, so they wrap it too.
            if(string.IsNullOrEmpty(str)) str = showTextOnEmpty;

            str = preConcatText + str + postConcatText;

            if(allCaps) str = str.ToUpper();
            
            SetText(str);
        }
    }
}

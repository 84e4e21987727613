/*
 * Every frame, collects the values of the DataBindingTextParameterLeaf components on the same
 * object, keyed by lower-cased parameter name. These are substituted into parameterizedText
 * through DataBindingHelper.ParameterizedFormat, and the result goes to the subclass's SetText.
 * The parameter components are gathered once in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.DataBindings {
    public abstract class DataBindingParameterizedTextLeafBase<TText> : MonoBehaviour {
        public TText text;
        [TextArea]
        public string parameterizedText;
        public float updateInterval = 0.1f;

        DataBindingTextParameterLeaf[] parameterLeafs;

        protected abstract void SetText(string text);

        public void OnValidate() {
            // Fills in a component of the text type from the same object when none is assigned.
            if(text == null)
                text = GetComponent<TText>();
        }

        public void Awake() {
            parameterLeafs = GetComponents<DataBindingTextParameterLeaf>();
        }

        public void Update() {
            UpdateLeaf();
        }

        public void UpdateLeaf() {
            Dictionary<string, string> parameterValueMap = new Dictionary<string, string>();

            foreach(var param in parameterLeafs) {
                // A parameter with no cached value is substituted as an empty string.
                var value = string.Empty;
                if(param.cachedObject != null) {
                    if(typeof(float) == param.targetField.fieldPropertyType) {
                        // The "n" format uses the current culture with two decimals; for example,
                        // 1234.5 becomes "1,234.50" under a culture that groups with commas.
                        value = string.Format("{0:n}", ((float)param.cachedObject));
                    } else if(typeof(double) == param.targetField.fieldPropertyType) {
                        value = string.Format("{0:n}", ((double)param.cachedObject));
                    } else {
                        value = param.cachedObject.ToString();
                    }
                }
                // Names are matched case-insensitively, so two leaves whose names differ only by
                // case make Add throw.
                var strippedName = param.parameterName.ToLower();
                parameterValueMap.Add(strippedName, value);
            }

            var formattedString = DataBindingHelper.ParameterizedFormat(parameterizedText, parameterValueMap);
            SetText(formattedString);
        }
    }
}

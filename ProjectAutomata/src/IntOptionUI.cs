/*
 * Integer option edited in a text field that only accepts integer characters. Input that does not
 * parse reverts to the value held in logic.
 */
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
    public class IntOptionUI : OptionUIBase<int> {
        [Header("UI Refs")]
        public TMP_InputField inputField;

        public void Awake() {
            inputField.characterValidation = TMP_InputField.CharacterValidation.Integer;
            // Six characters allow values from -99999 up to 999999.
            inputField.characterLimit = 6;
        }

        /// <inheritdoc />
        public override void UpdateModelFromUI() {
            // Input that the validation still lets through, such as empty text or a lone "-",
            // fails here and triggers the revert.
            if (!int.TryParse(inputField.text, out var v)) {
                UpdateModelFromLogic();
                UpdateUIFromModel();
                Debug.LogErrorFormat("Int parse failed on string {0}", inputField.text);
                return;
            }
            value = v;
        }

        /// <inheritdoc />
        public override void UpdateUIFromModel() {
            inputField.text = value.ToString();
        }
    }
}

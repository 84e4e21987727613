/*
 * Limits a blueprint name field to letters, digits and spaces, keeps it showing the entry's
 * current name while it isn't focused, and passes edits back when editing ends. BlockHotkeys and
 * UnblockHotkeys lock and unlock game input in matched pairs.
 */
using ProjectAutomata;
using TMPro;
using UnityEngine;

namespace UI.BlueprintsPanel
{
    public class BlueprintNameInputField : MonoBehaviour
    {
        [HideInInspector] public BlueprintUIEntry blueprintUiEntry;

        private TMP_InputField _inputField;

        private TMP_InputField inputField
        {
            get
            {
                if (_inputField == null)
                {
                    _inputField = GetComponent<TMP_InputField>();
                }

                return _inputField;
            }
        }

        private void Awake()
        {
            if (inputField)
            {
                inputField.onValidateInput = ValidateInput;
            }
        }

        /// <summary>
        /// Returning '\0' makes TMP_InputField drop the typed character, so only ASCII letters,
        /// digits and spaces get through.
        /// </summary>
        private static char ValidateInput(string text, int charIndex, char ch)
        {
            if (ch >= '0' && ch <= '9')
                return ch;

            if (ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z')
                return ch;

            if (ch == ' ')
                return ch;

            return '\0';
        }

        private bool hotkeysBlocked;

        /// <summary>
        /// Overwrites the field on every frame it isn't focused, so typed text survives only if
        /// OnInputEndEdit has stored it in the entry.
        /// </summary>
        public void Update()
        {
            if (inputField == null || blueprintUiEntry == null || inputField.isFocused)
                return;

            inputField.text = blueprintUiEntry.blueprintName;
        }

        public void OnInputEndEdit(string str)
        {
            // Empty input is ignored, leaving the previous name in place.
            if (string.IsNullOrEmpty(str) || blueprintUiEntry == null)
                return;

            blueprintUiEntry.blueprintNameFromInput = str;
        }

        public void BlockHotkeys()
        {
            // The flag keeps LockInput and UnlockInput balanced when these methods are called more
            // than once.
            if (hotkeysBlocked)
                return;

            hotkeysBlocked = true;
            InputManager.instance.LockInput();
        }

        public void UnblockHotkeys()
        {
            if (!hotkeysBlocked)
                return;

            hotkeysBlocked = false;
            InputManager.instance.UnlockInput();
        }

        private void OnDisable()
        {
            // Releases the input lock if the field is disabled while still holding it.
            UnblockHotkeys();
        }
    }
}

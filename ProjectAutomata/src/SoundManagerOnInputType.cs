/*
 * Plays UI sounds for an input field at the UI volume option. A typing sound plays on each change
 * while the field has focus, and a finish sound plays on submit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class SoundManagerOnInputType : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField inputField;

        private void Reset()
        {
            inputField = GetComponent<TMP_InputField>();
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable, so a disabled component plays
        /// nothing and repeated enables do not stack handlers.
        /// </summary>
        private void OnEnable()
        {
            if (inputField)
            {
                inputField.onValueChanged.AddListener(OnValueChanged);
                inputField.onSubmit.AddListener(OnEndEdit);
            }
        }

        private void OnDisable()
        {
            if (inputField)
            {
                inputField.onValueChanged.RemoveListener(OnValueChanged);
                inputField.onSubmit.RemoveListener(OnEndEdit);
            }
        }

        private void OnEndEdit(string value)
        {
            SoundManager.instance.PlayOneShot("OnFinishedTyped", SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
        }

        private void OnValueChanged(string newValue)
        {
            // The focus check keeps text set from code, while the field is unfocused, silent.
            if (inputField.isFocused)
                SoundManager.instance.PlayOneShot("OnTyped", SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
        }
    }
}

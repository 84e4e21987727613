/*
 * Prefills and focuses a save-name field with the current world's name when the panel is shown in
 * game. It raises the save event whenever Return or keypad Enter is pressed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class SavegameInputFieldUI : MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private TMP_InputField _inputField;

        [System.Serializable]
        public class TriggerSaveEvent : UnityEvent
        {
        }

        [UnityEngine.SerializeField]
        private TriggerSaveEvent triggerSave;

        private void OnEnable()
        {
            StartCoroutine(Select());
        }

        private IEnumerator Select()
        {
            // Waits one frame after enabling, then acts only when the main menu reports being in
            // game.
            yield return null;
            if (MainMenu.instance != null && MainMenu.instance.isIngame)
            {
                if (_inputField)
                {
                    _inputField.text = World.instance.worldName;
                    EventSystem.current.SetSelectedGameObject(_inputField.gameObject, new BaseEventData(EventSystem.current));
                }
            }
        }

        private void Update()
        {
            // Checked every frame while enabled, whichever control has focus.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                triggerSave.Invoke();
            }
        }
    }
}

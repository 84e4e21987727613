/*
 * Asset describing one bindable input: its default keys, display text, UI order and sensitivity.
 * When unityButtonKey is set, InputManager reads Unity's named input for it instead of the keys.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Input/Button")]
    [SavegameGameDataObject(gameDataType = "inputButtons")]
    public class InputButton : ScriptableObject
    {
        [GameDataObjectProperty(typeof(ButtonCategory))]
        public ButtonCategory category;

        [NonLocalizedField] public string unityButtonKey;
        public Key[] keys;
        public string displayName;
        [TextArea]
        public string description;
        public int uiOrder;
        public bool debugButton;

        /// <summary>
        /// Multiplies device axes and sets the per-second ramp of the simulated button axis in
        /// InputManager.
        /// </summary>
        public float sensitivity = 1000.0f;

        public override string ToString()
        {
            return InputManager.ToString(this);
        }
    }
}

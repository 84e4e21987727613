/*
 * Flips a GameObject's active state and a component's enabled flag, each only if assigned, when
 * the button is pressed. While enabled, it registers the button with the input manager's default
 * blocker and removes it again on disable.
 */
using UnityEngine;

namespace ProjectAutomata 
{
	public class ObjectButtonToggler : MonoBehaviour 
	{
		public bool ignoreInputFields;

		public GameObject gameObjectTarget;

		public Behaviour componentTarget;

		public InputButton button;

		private void OnEnable() {
			// Register button so it's blocked when we override inputs.
			if (button) {
				InputManager.instance.SetBlockHandler(InputManager.defaultBlocker, button);
			}
		}

		private void OnDisable() {
			// Unregister button when we toggle it off.
			if (button) {
				InputManager.instance.RemoveBlockHandler(InputManager.defaultBlocker, button);
			}
		}

		private void Update() 
		{
			// When ignoreInputFields is false, presses made while typing into a UI text field are
			// ignored.
			if (InputManager.GetButtonDown(button) && (ignoreInputFields || !Utils.IsInputtingTextToUI()) ) 
			{
				if (gameObjectTarget) {
					gameObjectTarget.SetActive(!gameObjectTarget.activeSelf);
				}

				if (componentTarget) {
					componentTarget.enabled = !componentTarget.enabled;
				}
			}
		}
	}
}

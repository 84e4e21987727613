/*
 * Shows and edits one input button's two key slots. StartRebind asks the keybinder for a key, and
 * OnBind writes that key into the stored array and redraws.
 */
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
	public class KeybindingOptionUI : OptionUIBase<Key[]> {
		[Header("UI Refs")]
		public TMP_Text[] buttonTexts;
		public Color textNormalColor;
		public Color textDiffColor;
		[HideInInspector]
		public InputButton inputButton;
		
		public IKeybinder keybinder;
		
		public void StartRebind(int index) {
			keybinder.StartBinding(k =>  {
				OnBind(k, index); 
			}, inputButton);
		}
		
		void OnBind(Key key, int index) {
			// The array from the getter is changed in place; InputManager only changes when the
			// owner syncs UI to logic.
			value[index] = key;
			UpdateUIFromModel();
		}
		
		/// <inheritdoc />
		public override void UpdateModelFromUI() {}

		/// <inheritdoc />
		public override void UpdateUIFromModel() {
			buttonTexts[0].text = InputManager.ToString(value[0]);
			buttonTexts[1].text = InputManager.ToString(value[1]);
			// Each slot turns textDiffColor when it differs from the key InputManager currently
			// holds, which marks edits that have not been applied.
			buttonTexts[0].color = InputManager.instance.GetKey(inputButton, 0).Equals(value[0]) ? textNormalColor : textDiffColor;
			buttonTexts[1].color = InputManager.instance.GetKey(inputButton, 1).Equals(value[1]) ? textNormalColor : textDiffColor;
			label.color = AreEqual(inputButton.keys, value) ? textNormalColor : textDiffColor;
		}

		/// <summary>
		/// Slots beyond the logic array's length must be empty (keyCode 0). For example, logic [A]
		/// and model [A, None] count as equal.
		/// </summary>
		private bool AreEqual(Key[] logic, Key[] model) {
			for (int i = 0; i < model.Length; i++) {
				if (i < logic.Length) {
					if (!logic[i].Equals(model[i])) {
						return false;
					}
				} else if ((int)model[i].keyCode != 0) {
					return false;
				}
			}
			return true;
		}
	}
}

/*
 * Binds a boolean option to a Unity Toggle by copying between the toggle's isOn and the stored
 * value. SetActiveValue sets the value and pushes it to logic at once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	public class ActionOptionUI : OptionUIBase<bool> {
		[Header("UI Refs")]
		public TMP_Text actionText;
		public Toggle toggle;
		
		public override void UpdateModelFromUI() {
			value = toggle.isOn;
		}

		public override void UpdateUIFromModel() {
			toggle.isOn = value;
		}

		/// <summary>
		/// Toggles that share one ToggleGroup allow at most one of them to be on.
		/// </summary>
		public void SetToggleGroup(ToggleGroup group) {
			toggle.group = group;
		}

		public void SetButtonText(string text) {
			actionText.text = text;
		}

		public void SetActiveValue(bool value) {
			// The toggle is not redrawn here; call UpdateUIFromModel to show the new value.
			this.value = value;
			UpdateLogicFromModel();
		}
	}
}

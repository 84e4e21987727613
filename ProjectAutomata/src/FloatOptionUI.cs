/*
 * Float option edited as text in an input field, parsed and printed using the current culture.
 */
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
	public class FloatOptionUI : OptionUIBase<float> {
		[Header("UI Refs")]
		public TMP_InputField inputField;

		/// <inheritdoc />
		public override void UpdateModelFromUI() {
			// On unparsable text such as "abc", the value is reloaded from logic and the field is
			// rewritten with it before the error is logged.
			if (!float.TryParse(inputField.text, out var v)) {
				UpdateModelFromLogic();
				UpdateUIFromModel();
				Debug.LogErrorFormat("Float parse failed on string {0}", inputField.text);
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

/*
 * String option copied to and from a text input field as it stands, without validation.
 */
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
	public class StringOptionUI : OptionUIBase<string> {
		[Header("UI Refs")]
		public TMP_InputField field;

		/// <inheritdoc />
		public override void UpdateUIFromModel() {
			field.text = value;
		}

		/// <inheritdoc />
		public override void UpdateModelFromUI() {
			value = field.text;
		}
	}
}

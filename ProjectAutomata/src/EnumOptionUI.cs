/*
 * Integer option backed by an EnumSelectionControl, whose selected index is the value. A selection
 * change only refreshes the shown description; logic is updated when the owner syncs UI to logic.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class EnumOptionUI : OptionUIBase<int> {
		public EnumSelectionControl selectionControl;
		public Transform dotsTransform;
		private float _difficultyModifier;
		
		public override OptionUI Initialize(Getter getter, Setter setter, string title) {
			// Dots are switched on for every enum option before base initialization sets the
			// getter, setter and label.
			SetDotsEnabled(true);
			return base.Initialize(getter, setter, title);
		}

		protected virtual void Awake() {
			selectionControl.onSelectionChanged += OnSelectionChanged;
		}

		protected virtual void OnDestroy() {
			// Unity's bool check on objects is false once the control is destroyed, so
			// unsubscribing is skipped then.
			if (selectionControl) {
				selectionControl.onSelectionChanged -= OnSelectionChanged;
			}
		}

		private void OnSelectionChanged(int index) {
			master.OnChange(this);
		}

		public void SetDotsEnabled(bool dotsEnabled) {
			dotsTransform.gameObject.SetActive(dotsEnabled);
		}

		public void SetEnumValues(string[] values) {
			selectionControl.enumValues = values;
			selectionControl.InitDots();
		}

		/// <inheritdoc />
		public override void UpdateModelFromUI() {
			value = selectionControl.value;
		}

		/// <inheritdoc />
		public override void UpdateUIFromModel() {
			selectionControl.value = value;
		}

		/// <inheritdoc />
		public override void UpdateModelFromLogic() {
			int logicValue = (int) @get();
			// A logic value of -1 is shown as index 0, and any other value, such as 3, is used as
			// it is. The cast needs the getter to return a boxed int.
			value = logicValue == -1 ? 0 : logicValue;
		}
	}
}

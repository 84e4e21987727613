/*
 * Float option on a FloatSlider that writes each slider change straight through to logic, going
 * from UI to model and then from model to logic.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class DynamicPercentageOptionUI : OptionUIBase<float> {
		[Header("UI Refs")]
		public FloatSlider sliderUi;
		
		public void SetSliderProps(float min, float max, float stepSize, bool remapPercentageText01 = false) {
			sliderUi.min = min;
			sliderUi.max = max;
			sliderUi.stepSize = stepSize;
			sliderUi.remapText01 = remapPercentageText01;
			sliderUi.ignoreDrag = true;
			// Live updates depend on this listener, so changes reach logic only after
			// SetSliderProps has been called.
			sliderUi.OnValueChanged.AddListener(ValueChanged);
		}

		private void ValueChanged(double value) {
			UpdateModelFromUI();
			UpdateLogicFromModel();
		}
		
		/// <inheritdoc />
		public override void UpdateModelFromUI() {
			value = (float) sliderUi.value;
		}

		/// <inheritdoc />
		public override void UpdateUIFromModel() {
			sliderUi.value = value;
		}
	}
}

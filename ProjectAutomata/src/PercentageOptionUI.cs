/*
 * Float option on a FloatSlider set up by SetSliderProps. Slider moves reach logic only when the
 * owner syncs UI to logic.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class PercentageOptionUI : OptionUIBase<float> {
		[Header("UI Refs")]
		public FloatSlider sliderUi;
		
		public void SetSliderProps(float min, float max, float stepSize, bool remapPercentageText01 = false) {
			sliderUi.min = min;
			sliderUi.max = max;
			sliderUi.stepSize = stepSize;
			sliderUi.remapText01 = remapPercentageText01;
		}

		/// <inheritdoc />
		public override void UpdateModelFromUI() {
			// The slider's value is narrowed to float.
			value = (float) sliderUi.value;
		}

		/// <inheritdoc />
		public override void UpdateUIFromModel() {
			sliderUi.value = value;
		}
	}
}

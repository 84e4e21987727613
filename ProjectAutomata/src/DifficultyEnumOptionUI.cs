/*
 * A difficulty dropdown that also shows the score modifier of the selected entry as a signed
 * percent, and hides that text when the option has no modifiers.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyEnumOptionUI : EnumOptionUI
    {
        public TextMeshProUGUI scoreModifierText;
        private float[] _scoreModifiers;

        public void SetScoreModifiers(float[] scoreModifiers)
        {
            _scoreModifiers = scoreModifiers;
        }

        /// <summary>
        /// SetScoreModifiers must be called before the first Update. Example: 0.25 shows "+25%",
        /// -0.1 shows "-10%", and an out-of-range selection shows "+0%".
        /// </summary>
        private void Update()
        {
            scoreModifierText.enabled = _scoreModifiers.Length != 0;
            if (!scoreModifierText.enabled)
            {
                return;
            }

            float value;
            try
            {
                value = _scoreModifiers[selectionControl.value];
            }
            catch (IndexOutOfRangeException)
            {
                value = 0;
            }

            scoreModifierText.text = $"{value * 100f:+0.#;-0.#;+0}%";
        }
    }
}

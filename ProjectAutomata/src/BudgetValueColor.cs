/*
 * Every updateInterval seconds, recolors a text field: negativeColor when its text contains a
 * minus sign, positiveColor otherwise. The timer uses unscaled time, so it keeps ticking when
 * Time.timeScale is zero.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BudgetValueColor : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI textFiled;
        public Color positiveColor;
        public Color negativeColor;
        public float updateInterval;
        float updateCounter;
        void Update()
        {
            updateCounter -= Time.unscaledDeltaTime;
            if (updateCounter < 0)
            {
                textFiled.color = textFiled.text.Contains("-") ? negativeColor : positiveColor;
                updateCounter = updateInterval;
            }
        }
    }
}

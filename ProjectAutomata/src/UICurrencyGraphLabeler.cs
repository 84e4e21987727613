/*
 * Formats graph axis values as currency text by passing each value to Currency.ToString.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Graph/CurrencyLabeler")]
    public class UICurrencyGraphLabeler : UIGraphLabeler
    {
        public override string FormatValue(float value)
        {
            return Currency.ToString(value);
        }
    }
}

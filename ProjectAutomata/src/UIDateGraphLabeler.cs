/*
 * Reads a graph value as whole days after year 1, month 1, day 1, truncating fractions, and
 * formats that date for the UI.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Graph/DateLabeler")]
    public class UIDateGraphLabeler : UIGraphLabeler
    {
        public override string FormatValue(float value)
        {
            GameDate d = new GameDate(1,1,1).AddDays((int)value);

            return d.ToUiString();
        }
    }
}

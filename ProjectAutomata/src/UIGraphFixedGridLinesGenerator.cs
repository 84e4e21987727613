/*
 * Yields maxGridLines evenly spaced grid lines that include both ends of the relevant range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Graph/FixedLinesGenerator")]
    public class UIGraphFixedGridLinesGenerator : UIGraphLinesGenerator
    {
        public int maxGridLines;

        public override IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction)
        {
            Vector2 position = Vector2.zero;
            var range = direction == UIGraph.GridLinesType.Horizontal ? vRange : hRange;
            // Horizontal lines step along the vertical range and vertical lines along the
            // horizontal one. Example: range 0..100 with maxGridLines 5 gives step 25 and values
            // 0, 25, 50, 75, 100.
            var step = (range.maxValue - range.minValue ) / (maxGridLines-1);

            for(int i = 0; i < maxGridLines; i++) {
                var dataValue = range.minValue + i * step;

                // The fixed coordinate sits at the other axis's minimum, and UIGraph extends the
                // line from there to that axis's maximum.
                position.x = direction == UIGraph.GridLinesType.Horizontal ? hRange.minValue : dataValue;
                position.y = direction == UIGraph.GridLinesType.Vertical ? vRange.minValue : dataValue;

                yield return new GridLineInfo {
                    position = position,
                    value = dataValue,
                    index = i
                };
            }
        }
    }
}

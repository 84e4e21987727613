/*
 * Yields a grid line every stepSize data units from the range minimum. A closing line at the
 * maximum follows when the steps don't land on it, so the top edge always gets a line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Graph/FlexibleLinesGenerator")]
    public class UIGraphFlexibleGridLinesGenerator : UIGraphLinesGenerator
    {
        public float stepSize;

        public override IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction)
        {
            Vector2 position = Vector2.zero;
            var range = direction == UIGraph.GridLinesType.Horizontal ? vRange : hRange;
            // Example: range 0..100 with stepSize 30 gives floor(3.33)=3, so lines at 0, 30, 60
            // and 90 with indexes 0 to 3.
            int maxGridLines = Mathf.FloorToInt( (range.maxValue - range.minValue) / stepSize );

            for(int i = 0; i <= maxGridLines; i++) {
                var dataValue = range.minValue + i * stepSize;

                position.x = direction == UIGraph.GridLinesType.Horizontal ? hRange.minValue : dataValue;
                position.y = direction == UIGraph.GridLinesType.Vertical ? vRange.minValue : dataValue;

                yield return new GridLineInfo {
                    position = position,
                    value = dataValue,
                    index = i
                };
            }

            // For range 0..90 the last step already hits 90, so nothing is added. For 0..100 a
            // line at 100 with index 4 follows.
            if (Mathf.Approximately( range.minValue + maxGridLines * stepSize, range.maxValue)) {
                yield break;
            }

            position.x = direction == UIGraph.GridLinesType.Horizontal ? hRange.minValue : range.maxValue;
            position.y = direction == UIGraph.GridLinesType.Vertical ? vRange.minValue : range.maxValue;

            yield return new GridLineInfo {
                position = position,
                value = range.maxValue,
                index = maxGridLines+1
            };
        }
    }
}

/*
 * Base asset for grid line generators. For one direction, it yields each line's start position in
 * data units, its data value and its index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class UIGraphLinesGenerator : ScriptableObject
    {
        public struct GridLineInfo
        {
            public Vector2 position;
            public float value;
            public int index;
        }

        public abstract IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction);
    }
}

/*
 * Serializable settings for laying out a settlement's urban area: a timeout for the initial build,
 * the area radius, and the size bounds and minimum area of building blocks.
 */
using System;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    public class SettlementUrbanAreaConfig
    {
        public float initialBuildTimeout = 10f;
        public int urbanAreaRadius = 25;
        [FormerlySerializedAs("_minBlockWidth")] public int minBlockWidth = 2;
        [FormerlySerializedAs("_maxBlockWidth")] public int maxBlockWidth = 3;
        [FormerlySerializedAs("_minBlockHeight")] public int minBlockHeight = 2;
        [FormerlySerializedAs("_maxBlockHeight")] public int maxBlockHeight = 3;
        public int minBlockArea = 6;
    }
}

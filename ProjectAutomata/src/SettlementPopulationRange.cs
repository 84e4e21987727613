using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public struct SettlementPopulationRange
    {
        // NOTE: coverage --> [0..1] for how much covered should "AUTO" population for this settlement be in the scenario editor.
        [Range(0f, 1f)] public float coverage;
        /// <summary>
        /// The population bounds, minPopulation and maxPopulation.
        /// </summary>
        public int minPopulation;
        public int maxPopulation;
    }
}

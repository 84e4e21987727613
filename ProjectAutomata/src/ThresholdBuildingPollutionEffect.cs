/*
 * Adds a 0 to 1 threshold and an isPolluted flag for subclasses; its own ApplyPollutionEffect does
 * nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ThresholdBuildingPollutionEffect : BuildingPollutionEffect
    {
        [Range(0f, 1f)]
        public float pollutionThreshold = 0.5f;

        public bool isPolluted { get; protected set; }

        public override void ApplyPollutionEffect()
        {
        }
    }
}

/*
 * Holds fifteen float settings for the pollution simulation as fields of a ScriptableObject, with
 * no logic of its own. Only cleanupRate (10) and globalCleanRemovalRate (0.05) have defaults, and
 * every other field stays zero until something assigns it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Tuning values of the compute-shader pollution strategy, loaded from content by
    /// CCComputePollutionStrategyParametersModel.
    /// </summary>
    public class ComputePollutionStrategyParameters : ScriptableObject
    {
        public float distanceAttenuation;
        public float cleanupRate = 10f;
        public float groundCleanupAmount;
        public float waterCleanupAmount;
        public float groundPollutionRate;
        public float waterPollutionRate;
        public float groundCleaningSpread;
        public float waterCleaningSpread;
        public float pollutionHeightFactor;
        public float cleaningHeightFactor;
        public float trafficPollutionAmount;
        public float trafficPollutionCutoff;
        public float urbanAreaTrafficPollutionModifier;
        public float startingPollution;
        public float globalCleanRemovalRate = 0.05f;
    }
}

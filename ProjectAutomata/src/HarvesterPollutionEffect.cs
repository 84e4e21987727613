using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Since Harvesters aren't inheriting from anything in common 
    /// we need to have separate class
    /// </summary>
    public class HarvesterPollutionEffect : ThresholdBuildingPollutionEffect
    {
        /// <summary>
        /// This is taken off once per polluted tile. With 0.25, four polluted tiles bring
        /// efficiency to zero.
        /// </summary>
        [Range(0f, 1f)]
        public float pollutionEfficiencyReduction;

        /// <summary>
        /// Whether pollution have reverse effect: harvester needs pollution to function
        /// </summary>
        [Tooltip("Whether pollution have reverse effect: harvester needs pollution to function")]
        public bool reversedEffect;

        private LazyComponentRef<Harvester> _harvester;
        public Harvester harvester => _harvester.Get(building);

        public override void ApplyPollutionEffect()
        {
            PollutionManager pollutionManager = ManagerBehaviour<PollutionManager>.instance;
            float efficiency = 1f;
            foreach (var coord in _affectedCoords)
            {
                float pollution = pollutionManager.GetPollution(coord.x, coord.y);
                // When the effect is reversed, clean tiles count as polluted. This assumes
                // pollution is in 0..1.
                if (reversedEffect) pollution = 1f - pollution;
                if (pollution > pollutionThreshold) efficiency = Mathf.Max(efficiency - pollutionEfficiencyReduction, 0f);
                // The loop stops at zero; a subtraction that would go below zero is clamped
                // to zero.
                if (efficiency <= 0f) break;
            }

            // Polluted means efficiency is about zero. An overshoot, for example with a
            // reduction of 0.3 over four tiles, has already been clamped to zero.
            isPolluted = Mathf.Approximately(efficiency, 0f);
            harvester.efficiency = efficiency;

            if (Mathf.Approximately(harvester.efficiency, 0f) && harvester.isWorking)
            {
                // Progress is reset and an event is sent on every check while the harvester stays
                // stopped and working.
                harvester.currentProgress = 0f;
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new PollutionEfficiencyCriticalEvent(harvester.building.GetOwner()));
            }
        }
    }
}

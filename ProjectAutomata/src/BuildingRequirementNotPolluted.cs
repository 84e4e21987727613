/*
 * Met when the building has no ThresholdBuildingPollutionEffect or when that effect reports it
 * isn't polluted.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingRequirementNotPolluted : BuildingRequirement {
        private LazyComponentRef<ThresholdBuildingPollutionEffect> _pollutionEffect;
        public override bool IsRequirementMet() {
            var pollution = _pollutionEffect.Get(this);

            if (!pollution)
                return true;

            return !pollution.isPolluted;
        }
    }
}

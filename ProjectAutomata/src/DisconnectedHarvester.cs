using System;
using UnityEngine;

namespace ProjectAutomata
{
    // standalone harvester
    [Serializable]
    public class DisconnectedHarvester : Harvester
    {
        /// <summary>
        /// Unlike the base check, storage space and node reservation are not checked here; only
        /// idle state, the CanWork flag and HasResources.
        /// </summary>
        public override bool CanStartWork()
        {
            return !isWorking && building.IsStateFlagSet(BuildingStateFlags.CanWork) && HasResources();
        }

        /// <summary>
        /// Same as the base Produce, but never puts results into module storage, so output is left
        /// to the recipe user.
        /// </summary>
        protected override RecipeUser.ProductionStatus Produce(float timeDelta)
        {
            var result = new RecipeUser.ProductionStatus(0, false, false);

            // SPECIAL: check for isWorking since UpdateHub could (for certain building) update our isWorking value multiple times causing issues
            if (!isWorking || !building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                return result;
            }

            result.workAmount = 1;
            currentProgress += GetProductionDelta(timeDelta);
            result.complete = currentProgress >= 1;
            if (result.complete)
            {
                // reset our status (defer product output to recipe user)
                StopWork();
            }

            return result;
        }
    }
}

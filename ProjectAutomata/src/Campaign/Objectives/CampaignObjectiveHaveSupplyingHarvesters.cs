/*
 * Objective that counts the modules of the active actor's ownerBuilding-type buildings that have a
 * road path to their owner's logistics, and completes when that count reaches harvestersAmount.
 * The count runs across all matching buildings together and is recomputed on every check, so
 * completion can be lost. A missing ownerBuilding counts as complete, and progressString is always
 * written, even for an amount of 1.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Have harvesters that supplying owner")]
    public class CampaignObjectiveHaveSupplyingHarvesters : CampaignObjective
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building ownerBuilding;

        [Range(1, 4)]
        public int harvestersAmount = 1;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            _isCompleted = false;

            if (ownerBuilding == null)
            {
                _isCompleted = true;
                return;
            }

            if (Player.activeActor == null)
                return;

            var supplyingHarvestersAmount = 0;
            // Example with harvestersAmount 2: a first matching building with one connected module
            // gives a count of 1 and the loop continues; a second with one more gives 2, writes
            // "2/2" and completes. Matching buildings that are not module owners add nothing.
            foreach (var build in Player.activeActor.buildings)
            {
                if (build.prefab.name == ownerBuilding.name)
                {
                    if (build.isModuleOwner)
                    {
                        foreach (var module in build.moduleOwner.modules)
                        {
                            if (module.transport.HasPath(build.logistics, ConnectivityNetworks.Road))
                                supplyingHarvestersAmount++;
                        }
                    }

                    if (supplyingHarvestersAmount >= harvestersAmount)
                    {
                        progressString = supplyingHarvestersAmount + "/" + harvestersAmount;
                        _isCompleted = true;
                        return;
                    }
                }
            }

            progressString = supplyingHarvestersAmount + "/" + harvestersAmount;
        }
    }
}

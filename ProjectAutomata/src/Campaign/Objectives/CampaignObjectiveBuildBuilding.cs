/*
 * Objective that counts the active actor's buildings whose prefab name equals the configured
 * building's name, and completes when that count reaches amount. Completion is recomputed on every
 * check, so it can turn false again if buildings are lost. With no building configured, the
 * objective counts as complete.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Build building")]
    public class CampaignObjectiveBuildBuilding : CampaignObjective
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [Range(1, 100)]
        public int amount = 1;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            _isCompleted = false;
            
            if (building == null)
            {
                _isCompleted = true;
                return;
            }

            if (Player.activeActor == null)
                return;
            
            var currentBuildingsAmount = 0;
            // Counting stops when it reaches amount. Example: with amount 3 and two matches,
            // progress reads "2/3" and the objective stays incomplete; a third match gives "3/3"
            // and completes it. With amount 1, progressString is never set.
            foreach (var build in Player.activeActor.buildings)
            {
                if (build.prefab.name == building.name)
                {
                    currentBuildingsAmount++;
                    if (currentBuildingsAmount >= amount)
                    {
                        if (amount > 1)
                            progressString = currentBuildingsAmount + "/" + amount;
                        _isCompleted = true;
                        return;
                    }
                }
            }

            if (amount > 1)
                progressString = currentBuildingsAmount + "/" + amount;
        }
    }
}

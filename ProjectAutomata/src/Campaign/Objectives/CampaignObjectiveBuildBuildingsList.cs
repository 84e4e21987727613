/*
 * Objective over a list of buildings, matched to the active actor's buildings by prefab name. With
 * buildAll false, one entry that is present completes it; with buildAll true, every entry must be
 * present. It is recomputed on each check, and a null list counts as complete.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Build buildings list")]
    public class CampaignObjectiveBuildBuildingsList : CampaignObjective
    {
        [GameDataObjectProperty(typeof(Building))]
        public List<Building> buildings;

        [Tooltip("If false - need to build any building from the list, if true - all of them")]
        public bool buildAll;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            _isCompleted = false;

            if (buildings == null)
            {
                _isCompleted = true;
                return;
            }

            if (Player.activeActor == null)
                return;

            // Example with buildAll true and entries A and B: if A exists and B does not, the loop
            // returns at B and the objective stays incomplete. A non-null empty list completes
            // only when buildAll is true.
            foreach (var building in buildings)
            {
                var playerHaveBuilding = false;
                foreach (var build in Player.activeActor.buildings)
                {
                    if (build.prefab.name == building.name)
                    {
                        playerHaveBuilding = true;
                        break;
                    }
                }

                if (playerHaveBuilding && !buildAll)
                {
                    _isCompleted = true;
                    return;
                }
                if (!playerHaveBuilding && buildAll)
                {
                    return;
                }
            }

            if (buildAll)
            {
                _isCompleted = true;
                return;
            }
        }
    }
}

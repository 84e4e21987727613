/*
 * Builds the status line for a building-efficiency objective. It asks the checker for the selected
 * building prefab and the count of remaining buildings, formats them as "name - count" and passes
 * that through GetFullStatusString. Without a checker the line is empty.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveStatusBuildingEfficiency : WorldEventObjectiveStatusViewModelBase
    {
        public override string currentStatus 
        { 
            get
            {
                if (checker == null)
                {
                    return string.Empty;
                }

                var building = checker.SelectedPrefab(worldEvent);
                int remainingCount = checker.RemainingBuildingsCount(worldEvent);
                string statusDetails = $"{building.buildingName} - {remainingCount}";

                return checker.GetFullStatusString(statusDetails);
            }
        }

        public WorldEventObjectiveCheckerBuildingEfficiency checker => GetChecker<WorldEventObjectiveCheckerBuildingEfficiency>();

        public WorldEventObjectiveStatusBuildingEfficiency(DynamicWorldEvent worldEvent) : base(worldEvent)
        {
        }
    }
}

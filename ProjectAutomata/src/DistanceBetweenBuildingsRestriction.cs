/*
 * Rejects a placement that is closer than minDistance to any existing building in the listed
 * categories, or to any building without a category. Squared distances are compared, so no square
 * root is taken.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Distance Between Buildings")]
public class DistanceBetweenBuildingsRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        // With minDistance 4 the limit is 16, so a building at squared distance 15 rejects. One at
        // exactly 16 passes because the comparison is strict.
        int minDistanceSq = this.minDistance * this.minDistance;
        foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList) {
            // Buildings with no category count against the placement whatever the categories list
            // holds.
            if (((building.category == null) || building.category.IsInAnyCategory(this.categories)) && (Tile.DistanceSq(tile, building.tile) < minDistanceSq)) {
                return BuildingValidationResponse.CANNOT_PLACE;
            }
        }
        return BuildingValidationResponse.VALID;
    }

    // Fields
    public int minDistance = 4;
    [GameDataObjectProperty(null)]
    public List<BuildingCategory> categories;
}

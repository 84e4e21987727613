/*
 * Keeps two tagged groups of settlement buildings apart. A building tagged from groupA must be at
 * least distance away from every settlement building tagged from groupB, and the reverse holds for
 * groupB. The distance comes from distanceFormula, evaluated on both tiles' coordinates and
 * rounded to an integer. Owners that are not settlements are not checked.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Distance To Settlement Buildings")]
public class DistanceToSettlementBuildingsRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        SettlementBase parent = owner as SettlementBase;
        if (!parent) {
            return BuildingValidationResponse.VALID;
        }
        // A prefab with tags from both groups is checked only against groupB, because groupA is
        // tested first.
        if (prefab.HasAnyTag(this.groupA)) {
            return this.EnforceDistance(tile, parent, this.groupB);
        }
        if (prefab.HasAnyTag(this.groupB)) {
            return this.EnforceDistance(tile, parent, this.groupA);
        }
        return BuildingValidationResponse.VALID;
    }

    private BuildingValidationResponse EnforceDistance(int tile, SettlementBase settlement, List<BuildingTag> tags)
    {
        Tile.GetCoordinates(tile, out int x, out int y);
        // The read lock covers the whole scan and is released in finally, including on the early
        // CANNOT_PLACE return.
        settlement.buildings.EnterReadLock();
        try {
            foreach (BuildingTag tag in tags) {
                foreach (Building building in settlement.buildings.Filter(tag)) {
                    if (!this.EnforceDistance(x, y, building)) {
                        return BuildingValidationResponse.CANNOT_PLACE;
                    }
                }
            }
        } finally {
            settlement.buildings.ExitReadLock();
        }
        return BuildingValidationResponse.VALID;
    }

    private bool EnforceDistance(int x, int y, Building building)
    {
        Tile.GetCoordinates(building.tile, out int buildingX, out int buildingY);
        SettlementDistanceRestrictionArguments arguments = new SettlementDistanceRestrictionArguments(x, y, buildingX, buildingY);
        // The formula result is rounded before comparing. With distance 3, a result of 2.6 rounds
        // to 3 and passes, while 2.4 rounds to 2 and fails.
        return (Mathf.RoundToInt((float) this.distanceFormula.Evaluate(arguments)) >= this.distance);
    }

    // Fields
    public int distance;
    [GameDataObjectProperty(typeof(BuildingTag))]
    public List<BuildingTag> groupA;
    [GameDataObjectProperty(typeof(BuildingTag))]
    public List<BuildingTag> groupB;
    [GameDataObjectProperty(typeof(Formula))]
    public Formula distanceFormula;
}

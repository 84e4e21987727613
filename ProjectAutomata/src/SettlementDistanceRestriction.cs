/*
 * Keeps a settlement's buildings within a band of distance from the center of the settlement's
 * region. The formula is evaluated on the tile and center coordinates, rounded, and must fall
 * between minDistance and maxDistance inclusive. Owners that are not settlements pass.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Settlement Distance", menuName = "Rise of Industry/Restrictions/Settlement Distance")]
public class SettlementDistanceRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        SettlementBase parent = owner as SettlementBase;
        if (!parent) {
            return BuildingValidationResponse.VALID;
        }
        Tile.GetCoordinates(tile, out int tileX, out int tileY);
        Tile.GetCoordinates(parent.region.center, out int centerX, out int centerY);
        SettlementDistanceRestrictionArguments arguments = new SettlementDistanceRestrictionArguments(tileX, tileY, centerX, centerY);
        // With minDistance 2 and maxDistance 10, a result of 1.4 rounds to 1 and fails, while 10.4
        // rounds to 10 and passes.
        int distance = Mathf.RoundToInt((float) this.distanceFormula.Evaluate(arguments));
        if ((distance < this.minDistance) || (distance > this.maxDistance)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    // Fields
    [FormerlySerializedAs("_maxDistance")]
    public int maxDistance = int.MaxValue;
    [FormerlySerializedAs("_minDistance")]
    public int minDistance;
    [GameDataObjectProperty(typeof(Formula))]
    public Formula distanceFormula;
}

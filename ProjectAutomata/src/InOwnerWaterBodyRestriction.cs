/*
 * Requires the tile to be in the same water body as the hub. The restriction takes any hub
 * connection tile on the named water network and asks the water-body map whether that tile and the
 * placement tile are connected. context.hub must be set.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "In Owner Water Body", menuName = "Rise of Industry/Restrictions/In Owner Water Body")]
public class InOwnerWaterBodyRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, System.Collections.Generic.List<int> affectedTiles, SettlementTier tier)
    {
        int anyConnectionTile = context.hub.topology.GetAnyConnectionTile(this.waterNetwokName, true);
        if (!World.Water.waterBodies.AreWaterTilesConnected(tile, anyConnectionTile)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    // Fields
    [NonLocalizedField]
    public string waterNetwokName = "Water";
}

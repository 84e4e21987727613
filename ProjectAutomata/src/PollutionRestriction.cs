/*
 * Refuses placement where the pollution manager reports more than maxPollution at the tile.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Pollution")]
public class PollutionRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, System.Collections.Generic.List<int> affectedTiles, SettlementTier tier)
    {
        // The negated <= treats a value equal to the limit as allowed; for example, 5 passes with
        // maxPollution 5. A NaN reading is refused, because every comparison with NaN is false.
        if (!(ManagerBehaviour<PollutionManager>.instance.GetPollution(tile) <= this.maxPollution)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    // Fields
    public float maxPollution;
}

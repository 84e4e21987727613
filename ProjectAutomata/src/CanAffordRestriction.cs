/*
 * Rejects a placement when the owner's money agent cannot pay what this prefab costs that owner on
 * the chosen tile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
[CreateAssetMenu(
    fileName = "Can Afford",
    menuName = "Rise of Industry/Restrictions/Can Afford"
)]
public class CanAffordRestriction : BuildingPlacementRestriction
{
    /// <summary>
    /// Cost depends on both owner and tile, so the same prefab can pass on one tile and fail on
    /// another.
    /// </summary>
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner,
        PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier) =>
            owner.Get<IMoneyAgent>().CanPay(prefab.GetCostForActor(owner, tile))
                ? BuildingValidationResponse.VALID
                : BuildingValidationResponse.CANNOT_PLACE;
}
}

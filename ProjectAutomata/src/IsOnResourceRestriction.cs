/*
 * Allows placement only on a tile that is not blocked by a building and whose resource node comes
 * from the configured resource prefab. A tile with no node is refused.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Is On Resource", menuName = "Rise of Industry/Restrictions/Is On Resource")]
public class IsOnResourceRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, System.Collections.Generic.List<int> affectedTiles, SettlementTier tier)
    {
        if (ManagerBehaviour<World>.instance.block.IsBlocked(tile, BlockReason.Building)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        // The node array is indexed directly by tile, so tile must lie within the world's tile
        // range.
        ResourceNode node = World.ResourceNodes.resourceNodes[tile];
        if ((node == null) || (node.prefab != this.resource)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    // Fields
    [GameDataObjectProperty(typeof(ResourceNode))]
    public ResourceNode resource;
}

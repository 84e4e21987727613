/*
 * Applies only when a campaign controller exists and only to the active player. For them, the tile
 * must fall in a region that the campaign controller says has the shops a headquarters needs.
 * Other owners, and play without a campaign controller, are not restricted.
 */
namespace ProjectAutomata;

using Campaign;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Assistant Player Headquarters Shops")]
public class PlaceHeadquartersInRegionThreeShopsRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        if (ManagerBehaviour<CampaignController>.instance == null) {
            return BuildingValidationResponse.VALID;
        }
        if (owner != Player.activeActor) {
            return BuildingValidationResponse.VALID;
        }
        Region region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);
        if (region == null) {
            // A tile that maps to no region is refused.
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        // Whether the region has the shops a headquarters needs is decided entirely by the
        // campaign controller.
        if (ManagerBehaviour<CampaignController>.instance && !ManagerBehaviour<CampaignController>.instance.RegionHasNeededShopsForHeadquarters(region)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }
}

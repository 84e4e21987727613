/*
 * Caps how many buildings of the same prefab an owner may have. When perRegion is set, the cap
 * applies separately in each region the footprint touches; otherwise it applies across all of the
 * owner's buildings.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Limited Amount", menuName = "Rise of Industry/Restrictions/Limited Amount")]
public class LimitedAmountRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        bool result;
        if (this.perRegion) {
            // The pooled set holds each region once even when many tiles share it, and it goes
            // back to the pool after use.
            HashSet<Region> hashSetFromPool = HashSetPool<Region>.Get();
            foreach (int affectedTile in affectedTiles) {
                hashSetFromPool.Add(ManagerBehaviour<RegionManager>.instance.GetRegionByTile(affectedTile));
            }
            result = this.ValidateRegions(hashSetFromPool, owner, prefab);
            HashSetPool<Region>.Return(hashSetFromPool);
        } else {
            // With maxAmount 3 and three already built, 3 < 3 is false, so a fourth is refused.
            result = owner.buildings.Count(prefab) < this.maxAmount;
        }
        if (!result) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    private bool ValidateRegions(HashSet<Region> regions, IActor owner, Building prefab)
    {
        foreach (Region region in regions) {
            int countInRegion = 0;
            foreach (Building building in owner.buildings.Filter(prefab)) {
                // The pre-increment stops as soon as the region count reaches maxAmount. With
                // maxAmount 2, a second existing building in any touched region rejects. A region
                // holding none of this prefab always passes.
                if ((building.region == region) && (++countInRegion >= this.maxAmount)) {
                    return false;
                }
            }
        }
        return true;
    }

    // Fields
    public int maxAmount;
    public bool perRegion;
}

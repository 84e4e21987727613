/*
 * Requires the placing actor to own the building's permit in every region its tiles touch, with an
 * allowance for a few buildings without it. ValidatePlacement resolves the permit type from the
 * prefab or its category, then gathers connection tiles and tagged footprint tiles into a shared
 * buffer. ValidateTiles reduces each tile set to distinct regions, and ValidateRegions checks who
 * owns the permit in each. _requiredPermitType and _limitExceeded are set during validation and
 * read by GetValidationError, so the message is meaningful only after ValidatePlacement.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Owns Permit", menuName = "Rise of Industry/Restrictions/Owns Permit")]
public class OwnsPermitRestriction : BuildingPlacementRestriction
{
    // Methods
    public bool ValidateTiles(List<int> tiles, IActor owner, Building prefab, PermitType requiredPermit)
    {
        // Collects the distinct regions of the tiles in a pooled set, which is returned to the
        // pool once the region check is done.
        HashSet<Region> hashSetFromPool = HashSetPool<Region>.Get();
        foreach (int tile in tiles) {
            hashSetFromPool.Add(ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile));
        }
        bool result = this.ValidateRegions(hashSetFromPool, owner, prefab, requiredPermit);
        HashSetPool<Region>.Return(hashSetFromPool);
        return result;
    }

    public bool ValidateRegions(HashSet<Region> regions, IActor owner, Building prefab, PermitType requiredPermit)
    {
        // If ignoreIfNoPermitsOwned is set and the owner holds no permit of the stored
        // _requiredPermitType, regions whose permit nobody owns are let through. This is computed
        // once, before the region loop.
        bool ignoreMissingPermit = this.ignoreIfNoPermitsOwned && !ManagerBehaviour<PermitManager>.instance.HasAnyPermits(owner, this._requiredPermitType);
        foreach (Region region in regions) {
            IActor actor = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, requiredPermit);
            // Regions where this actor owns the permit pass. A region owned by another actor
            // always falls through to the allowance check, as does an unowned region unless
            // ignoreMissingPermit applies.
            if ((actor != owner) && !(ignoreMissingPermit && (actor == null))) {
                BuildingCategory buildingCategory = prefab.category as BuildingCategory;
                // A missing category or an allowance of zero or less means no building of this
                // kind is allowed there without the permit.
                if ((buildingCategory == null) || (buildingCategory.allowedWithoutPermit <= 0)) {
                    return false;
                }
                int countInRegion = 0;
                foreach (Building building in owner.buildings.Filter(prefab)) {
                    // With allowedWithoutPermit 2 and two of this prefab already in the region,
                    // the count reaches 2 and the placement fails with the limit message. With
                    // only one already there, the region passes.
                    if ((building.region == region) && ((++countInRegion >= buildingCategory.allowedWithoutPermit))) {
                        // This flag makes GetValidationError return limitExceededValidationError
                        // instead of the permit message.
                        this._limitExceeded = true;
                        return false;
                    }
                }
            }
        }
        return true;
    }

    private bool ValidateConnectionTiles(IActor owner, Building prefab, int tile, Direction rotation, BuildingTopology topology, PermitType requiredPermit)
    {
        // The shared buffer is cleared and refilled; it is passed to ValidateTiles before any
        // later refill.
        this._tilesToValidate.Clear();
        topology.GetConnectionTiles(this._tilesToValidate, tile, rotation);
        return this.ValidateTiles(this._tilesToValidate, owner, prefab, requiredPermit);
    }

    private bool ValidateAffectedTiles(IActor owner, Building prefab, int tile, Direction rotation, BuildingTopology topology, PermitType requiredPermit)
    {
        if (this.validateAffectedTilesWithNoTag) {
            this._tilesToValidate.Clear();
            topology.GetAffectedTilesWithNoTag(tile, rotation, this._tilesToValidate);
            if (!this.ValidateTiles(this._tilesToValidate, owner, prefab, requiredPermit)) {
                return false;
            }
        }
        // Tags are checked in array order, and the first tile set that fails stops the scan.
        string[] strArray = this.validateAffectedTilesWithTags;
        for (int i = 0; i < strArray.Length; i++) {
            string tag = strArray[i];
            this._tilesToValidate.Clear();
            topology.GetAffectedTilesWithTag(tile, rotation, tag, this._tilesToValidate);
            if (!this.ValidateTiles(this._tilesToValidate, owner, prefab, requiredPermit)) {
                return false;
            }
        }
        return true;
    }

    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        // Settlement owners need no permit.
        if (owner is SettlementBase) {
            return BuildingValidationResponse.VALID;
        }
        // Reset on each call so a limit message from an earlier validation does not carry over.
        this._limitExceeded = false;
        BuildingTopology topology = prefab.topology;
        BuildingCategory category = prefab.category as BuildingCategory;
        // The prefab's own buildPermit takes precedence; otherwise the category supplies one. If
        // no permit is resolved, the next check lets the placement through.
        this._requiredPermitType = prefab.buildPermit ?? category?.GetRequiredPermit();
        if (!this._requiredPermitType) {
            return BuildingValidationResponse.VALID;
        }
        if (this.validateConnectionTiles && !this.ValidateConnectionTiles(owner, prefab, tile, rotation, topology, this._requiredPermitType)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        if (!this.ValidateAffectedTiles(owner, prefab, tile, rotation, topology, this._requiredPermitType)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    public override string GetValidationError()
    {
        try {
            if (this._limitExceeded) {
                return this.limitExceededValidationError;
            }
            // The {0} placeholder receives the permit's display name. If formatting throws, for
            // example when no permit type was resolved, the base message is used.
            return string.Format(this.validationError, this._requiredPermitType.displayName);
        } catch {
            return base.GetValidationError();
        }
    }

    // Fields
    [FormerlySerializedAs("_validateConnectionTiles")]
    public bool validateConnectionTiles = true;
    [FormerlySerializedAs("_validateAffectedTilesWithNoTag")]
    public bool validateAffectedTilesWithNoTag = true;
    [FormerlySerializedAs("validationErrorCountLimit"), TextArea]
    public string limitExceededValidationError;
    [FormerlySerializedAs("_validateAffectedTilesWithTags")]
    public string[] validateAffectedTilesWithTags;
    /// <summary>
    /// Lets unowned regions pass when the owner holds no permit of the required type at all.
    /// </summary>
    public bool ignoreIfNoPermitsOwned;
    private List<int> _tilesToValidate = new List<int>();
    private PermitType _requiredPermitType;
    private bool _limitExceeded;
}

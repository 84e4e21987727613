/*
 * Runs a building's placement restrictions in priority order and stops at the first one that
 * rejects. It records that restriction so the UI can later ask for its error text. The order comes
 * from sorting once game data has loaded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
public class BuildingPlacementValidator : BuildingBehaviour, IBuildingPlacementRestriction
{
    [FormerlySerializedAs("_restrictions")]
    public BuildingPlacementRestriction[] restrictions;

    /// <summary>
    /// Set by the last ValidatePlacement call: the rejecting restriction, or null after a full
    /// pass.
    /// </summary>
    private IBuildingPlacementRestriction _failedRestriction;
    public IBuildingPlacementRestriction failedRestriction => _failedRestriction;
    public override bool removeOnPreview => false;

    public BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context,
        int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier = null) {
        foreach (var restriction in restrictions) {
            // Restriction assets can be shared between buildings, so each is locked while it runs
            // to keep concurrent validations from entering the same asset together.
            lock (restriction) {
                BuildingValidationResponse response =
                    restriction.ValidatePlacement(prefab, owner, context, tile, rotation, affectedTiles, tier);
                // Any non-zero response counts as a rejection and is returned unchanged, so later
                // restrictions are skipped.
                if (response != 0) {
                    _failedRestriction = restriction;
                    return response;
                }
            }
        }

        // Cleared on success so GetValidationError returns an empty string and ValidationFailed
        // returns false.
        _failedRestriction = null;
        return BuildingValidationResponse.VALID;
    }

    /// <summary>
    /// Same check, with tile and rotation taken from a Placement.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context,
        Placement placement, List<int> affectedTiles, SettlementTier tier) => ValidatePlacement(prefab, owner, context,
        placement.tile, placement.rotation, affectedTiles, tier);

    public string GetValidationError() {
        return !ValidationFailed() ? string.Empty : _failedRestriction.GetValidationError();
    }

    public bool ValidationFailed() => _failedRestriction != null;

    public override void OnGameDataLoaded()
    {
        base.OnGameDataLoaded();
        // Sorted in place once data is loaded. For priorities 5, 1000 and 1000 the rule at 5 runs
        // first.
        Array.Sort(restrictions, (x, y) => x.validationPriority.CompareTo(y.validationPriority));
    }
}
}

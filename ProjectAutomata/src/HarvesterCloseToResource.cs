/*
 * Allows placement only if a resource node within the harvester's radius of the tile is of the
 * configured prefab, can be harvested and is not reserved.
 */
namespace ProjectAutomata;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Harvester Close To Resource")]
public class HarvesterCloseToResource : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        // The method-group delegate is built once and cached, so repeated validations do not
        // allocate a new one.
        this._validateResourceDelegate ??= this.ValidateResource;
        if (!ResourceNode.All.Any(tile, prefab.harvester.radius, this._validateResourceDelegate)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    public override string GetValidationError()
    {
        // Returns the configured message as is, with no placeholder filling.
        return this.validationError;
    }

    private bool ValidateResource(ResourceNode resourceToValidate)
    {
        return ((this.resource == resourceToValidate.prefab) && resourceToValidate.canBeHarvested) && !resourceToValidate.reserved;
    }

    // Fields
    [GameDataObjectProperty(typeof(ResourceNode))]
    public ResourceNode resource;
    private Func<ResourceNode, bool> _validateResourceDelegate;
}

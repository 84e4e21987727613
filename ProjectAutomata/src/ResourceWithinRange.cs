/*
 * Base for restrictions that need a harvestable, unreserved resource node of a recipe's product
 * within some range of the tile. Subclasses decide where the fallback recipe comes from and how
 * large the range is. ValidatePlacement stores the chosen recipe in _recipe, and both the cached
 * node predicate and GetValidationError read that field, so they depend on the latest validation.
 */
namespace ProjectAutomata;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract class ResourceWithinRange : BuildingPlacementRestriction
{
    // Methods
    protected abstract Recipe GetRecipe(Building prefab, ModuleOwner moduleOwnerPrefab);

    protected abstract float GetValidationRange(Building prefab, ModuleOwner moduleOwnerPrefab);

    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        // A placed hub takes precedence over a hub prefab; with neither, subclasses receive null.
        ModuleOwner moduleOwnerPrefab = null;
        if (context.hub != null) {
            moduleOwnerPrefab = context.hub.prefab.moduleOwner;
        } else if (context.hubPrefab != null) {
            moduleOwnerPrefab = context.hubPrefab.moduleOwner;
        }
        // A recipe given in the context overrides the subclass fallback.
        this._recipe = context.recipe;
        if (this._recipe == null) {
            this._recipe = this.GetRecipe(prefab, moduleOwnerPrefab);
        }
        this._validateResourceDelegate ??= this.ValidateResource;
        if (!ResourceNode.All.Any(tile, this.GetValidationRange(prefab, moduleOwnerPrefab), this._validateResourceDelegate)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    public override string GetValidationError()
    {
        try {
            return string.Format(validationError, this.harvestedResource.productName);
        } catch {
            return base.GetValidationError();
        }
    }

    private bool ValidateResource(ResourceNode resource)
    {
        // A node must agree on water. A recipe used by a water harvester needs a node that can
        // spawn on water, and any other recipe needs one that cannot. The node's product must also
        // be the harvested resource, and the node must be harvestable and not reserved.
        return (((this._recipe.usedByWaterResourceHarvester == resource.generation.canSpawnOnWater) && (this.harvestedResource == resource.resourceProduct)) && resource.canBeHarvested) && !resource.reserved;
    }

    // Properties
    protected ProductDefinition harvestedResource => this._recipe.result.entries[0].definition;

    // Fields
    protected Recipe _recipe;
    private Func<ResourceNode, bool> _validateResourceDelegate;
}

/*
 * Warns, rather than refusing, when the region at the tile does not offer the first product of the
 * building's initial recipe. That product is cached in _usedProduct so that GetValidationError can
 * name it afterwards.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Resource exists in region")]
public class ResourceExistsInRegion : BuildingPlacementRestriction
{
    // Fields
    private ProductDefinition _usedProduct;

    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        this._usedProduct = prefab.recipeUser.initialRecipe.firstResult;
        if (!ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile).IsResourceAvailable(this._usedProduct)) {
            return BuildingValidationResponse.WARNING;
        }
        return BuildingValidationResponse.VALID;
    }

    public override string GetValidationError()
    {
        try {
            // The {0} placeholder receives the cached product name. If formatting throws, for
            // example when no validation has run yet, the base message is returned.
            return string.Format(validationError, _usedProduct.productName);
        } catch {
            return base.GetValidationError();
        }
    }
}

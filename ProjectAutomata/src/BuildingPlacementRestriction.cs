/*
 * Base asset for one placement rule, with the error text to show and a priority that decides when
 * it runs among a building's other rules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
public abstract class BuildingPlacementRestriction : ScriptableObject, IBuildingPlacementRestriction
{
    [TextArea] [FormerlySerializedAs("_validationError")]
    public string validationError;
    /// <summary>
    /// BuildingPlacementValidator sorts ascending on this value, so lower numbers are checked
    /// first.
    /// </summary>
    public int validationPriority = 1000;
    public abstract BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner,
        PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier);

    public virtual string GetValidationError() => validationError;
}
}

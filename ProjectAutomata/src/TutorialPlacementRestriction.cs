/*
 * Lets the tutorial manager veto the active player's placements by tile and rotation; other owners
 * are not checked.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Tutorial Placement", menuName = "Rise of Industry/Restrictions/Tutorial Placement")]
public class TutorialPlacementRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, System.Collections.Generic.List<int> affectedTiles, SettlementTier tier)
    {
        // The owner is checked first, so the tutorial manager is asked only about the active
        // player's placements.
        if ((owner == Player.activeActor) && !ManagerBehaviour<TutorialManager>.instance.CanBuildAt(tile, rotation)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }
}

/*
 * Placement rule that checks a prefab for an owner, context, tile, rotation, affected tiles and
 * tier, returning valid, warning or cannot-place along with an error text.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IBuildingPlacementRestriction
	{
		BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier);

		string GetValidationError();
	}
}

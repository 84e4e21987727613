/*
 * Requires that the owning settlement's urban planner can fit a block around the prefab at the
 * anchor tile and rotation; owners that are not settlements always pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Within Residential Block", menuName = "Rise of Industry/Restrictions/Within Residential Block")]
	public class WithinResidentialBlock : BuildingPlacementRestriction
	{
		public override BuildingValidationResponse ValidatePlacement
		(
			Building prefab,
			IActor owner,
			PlacementContext context,
			int tile,
			Direction rotation,
			List<int> affectedTiles,
			SettlementTier tier
		)
		{
			if (owner is SettlementBase settlement == false)
			{
				return BuildingValidationResponse.VALID;
			}

			// Judged from prefab, anchor tile and rotation alone; affectedTiles is not consulted.
			if (!settlement.urbanPlanner.CanPlaceBlockAroundBuilding(prefab, tile, rotation))
			{
				return BuildingValidationResponse.CANNOT_PLACE;
			}

			return BuildingValidationResponse.VALID;
		}
	}
}

/*
 * Accepts a residential placement only when the owning settlement's urban planner accepts every
 * affected tile; owners that are not settlements pass unchecked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Valid Residential Location", menuName = "Rise of Industry/Restrictions/Valid Residential Location")]
	public class ValidResidentialLocation : BuildingPlacementRestriction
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
			var settlement = owner as SettlementBase;

			// The Unity object test is false both when the cast fails and when the settlement has
			// been destroyed.
			if (!settlement)
			{
				return BuildingValidationResponse.VALID;
			}

			foreach (var tileIndex in affectedTiles)
			{
				// The first rejected tile ends the check.
				if (!settlement.urbanPlanner.ValidateTile(tileIndex))
				{
					return BuildingValidationResponse.CANNOT_PLACE;
				}
			}

			return BuildingValidationResponse.VALID;
		}
	}
}

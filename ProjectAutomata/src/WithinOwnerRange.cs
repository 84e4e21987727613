/*
 * Keeps a module's tiles inside its hub's range. The hub prefab and tile come from an existing hub
 * in the context when there is one, otherwise from the context's hub prefab and tile; placements
 * with neither pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Within Owner Range", menuName = "Rise of Industry/Restrictions/Within Owner Range")]
	public class WithinOwnerRange : BuildingPlacementRestriction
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
			var hubPrefab = context.hub != null ? context.hub.prefab : context.hubPrefab;

			if (hubPrefab == null)
			{
				return BuildingValidationResponse.VALID;
			}

			var moduleOwner = hubPrefab.moduleOwner;
			// An existing hub takes precedence over hubTile, matching how hubPrefab was chosen.
			var hubTile = context.hub != null ? context.hub.tile : context.hubTile;

			foreach (var tileIndex in affectedTiles)
			{
				// One out-of-range tile rejects the whole placement.
				if (!moduleOwner.IsWithinRange(hubTile, tileIndex))
				{
					return BuildingValidationResponse.CANNOT_PLACE;
				}
			}

			return BuildingValidationResponse.VALID;
		}
	}
}

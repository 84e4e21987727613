/*
 * Accepts a placement only when a water tile lies within range tiles of the anchor tile, measured
 * as a square (larger of the x and y distances).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Water Within Range", menuName = "Rise of Industry/Restrictions/Water Within Range")]
	public class WaterWithinRange : BuildingPlacementRestriction
	{
		[FormerlySerializedAs("_range")] public int range = 20;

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
			Tile.GetCoordinates(tile, out int cx, out int cy);

			// Scans square rings from the outermost (i = range) inward to 1, so the anchor tile
			// itself is never tested and range 0 always fails. Each ring's bottom row, right
			// column, top row and left column are walked with corners visited by the rows only,
			// e.g. range 1 tests exactly the 8 neighbours.
			for (int i = range; i > 0; i--)
			{
				int left = cx - i;
				int right = cx + i;
				int top = cy - i;
				int bottom = cy + i;

				for (int x = left; x <= right; x++)
				{
					if (IsValidTileWithWater(x, bottom))
					{
						return BuildingValidationResponse.VALID;
					}
				}

				for (int y = bottom - 1; y > top; y--)
				{
					if (IsValidTileWithWater(right, y))
					{
						return BuildingValidationResponse.VALID;
					}
				}

				for (int x = right; x >= left; x--)
				{
					if (IsValidTileWithWater(x, top))
					{
						return BuildingValidationResponse.VALID;
					}
				}

				for (int y = top + 1; y < bottom; y++)
				{
					if (IsValidTileWithWater(left, y))
					{
						return BuildingValidationResponse.VALID;
					}
				}
			}

			return BuildingValidationResponse.CANNOT_PLACE;
		}

		/// <summary>
		/// Coordinates off the map count as dry, which clips rings that cross the edge.
		/// </summary>
		private bool IsValidTileWithWater(int x, int y)
		{
			return x >= 0 && x < World.Size && y >= 0 && y < World.Size && World.Water.IsWater(Tile.GetIndex(x, y));
		}
	}
}

/*
 * Holds the building that was placed and the list of tile indices it affects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Something was built.
	/// </summary>
	public class BuildingPlacedGameAction
	{
		public Building building { get; set; }
		public List<int> affectedTiles { get; set; }
		public BuildingPlacedGameAction(){}

		public BuildingPlacedGameAction(Building building, List<int> affectedTiles)
		{
			this.building = building;
			this.affectedTiles = affectedTiles;
		}

		private int GetDistanceToRegionCenter(Settlement settlement, int tile)
		{
			var regionCenter = Tile.GetIndex(settlement.region.regionalBuilding.transform.position);
			return GetDistanceBetweenTiles(regionCenter, tile);
		}

		private int GetDistanceBetweenTiles(int tile, int otherTile)
		{
			// The tile distance is rounded up to a whole number. For example, 2.3 becomes 3.
			var dist = (int)Mathf.Ceil(Tile.Distance(tile, otherTile));
			return dist;
		}
	}
}

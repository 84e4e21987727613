/*
 * Collects the buildings, connectivity tiles and bridges chosen for a new blueprint, along with
 * its name and cost text, and measures the size of that selection. Counts are checked against
 * limits of 40 for buildings plus bridges and 400 for tiles. CalculateSize resets the bounds and
 * then widens them for each connectivity tile, each tile touched by each building and both road
 * ends of each bridge. All of these are measured as offsets from the tile that contains the given
 * center.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
	public class BlueprintCreationData
	{
		public const string defaultName = "New Layout";

		public string name = "New Layout";

		public string costString = "0$";

		public readonly List<Building> buildings = new List<Building>();

		/// <summary>
		/// Tile indices used for the tile count and for sizing, while connectivityTilesData holds
		/// the entries that Blueprint.Create converts.
		/// </summary>
		public readonly List<int> connectivityTiles = new List<int>();

		public readonly List<ConnectivityTileData> connectivityTilesData = new List<ConnectivityTileData>();

		public readonly List<BridgeData> bridges = new List<BridgeData>();

		public string maxBuildingsAmountString = 40.ToString();

		public string maxTilesAmountString = 400.ToString();

		public int width;

		public int height;

		private float _minX;

		private float _maxX;

		private float _maxZ;

		private float _minZ;

		public const int maxBuildingsAmount = 40;

		public const int maxTilesAmount = 400;

		/// <summary>
		/// Bridges count toward the building limit, not the tile limit.
		/// </summary>
		public int selectedBuildingsAmount => buildings.Count + bridges.Count;

		public int selectedTilesAmount => connectivityTiles.Count;

		public string selectedBuildingsAmountString => selectedBuildingsAmount.ToString();

		public string selectedTilesAmountString => selectedTilesAmount.ToString();

		public bool IsEmpty()
		{
			return buildings.Count == 0 && connectivityTiles.Count == 0 && bridges.Count == 0;
		}

		public bool MaxAmountExceeded()
		{
			// Only counts strictly above the limit fail, so exactly 40 buildings and 400 tiles are
			// accepted.
			return selectedBuildingsAmount > 40 || selectedTilesAmount > 400;
		}

		public void Clear()
		{
			// Clear leaves costString, width and height as they were.
			name = "New Layout";
			buildings.Clear();
			connectivityTiles.Clear();
			connectivityTilesData.Clear();
			bridges.Clear();
		}

		public void CalculateSize(Vector3 centerPos)
		{
			// The center is snapped to the position of the tile it falls in, so offsets are
			// measured between tile positions.
			var center = Tile.GetPosition(Tile.GetIndex(centerPos));
			width = 0;
			height = 0;
			// Bounds start at zero rather than at the first item, so the center tile is always
			// inside them and width and height are at least 1.
			_minX = 0;
			_maxX = 0;
			_minZ = 0;
			_maxZ = 0;

			foreach (int connectivityTile in connectivityTiles)
				ExpandBoundariesToTile(center, connectivityTile);

			var affectedTilesCache = ListPool<int>.Get();
			foreach (Building building in buildings)
			{
				affectedTilesCache.Clear();
				building.topology.GetAffectedTiles(affectedTilesCache);
				foreach (int tile in affectedTilesCache)
					ExpandBoundariesToTile(center, tile);
			}

			foreach (BridgeData bridge in bridges)
			{
				ExpandBoundariesToTile(center, Tile.GetIndex(bridge.roadOnePos));
				ExpandBoundariesToTile(center, Tile.GetIndex(bridge.roadTwoPos));
			}

			// For example, x offsets from -2 to 3 give |-2 - 3| + 1 = 6.
			width = Mathf.RoundToInt(Mathf.Abs(_minX - _maxX) + 1);
			height = Mathf.RoundToInt(Mathf.Abs(_minZ - _maxZ) + 1);
		}

		private void ExpandBoundariesToTile(Vector3 centerPos, int tile)
		{
			Vector3 position = Tile.GetPosition(tile);
			var xOffset = position.x - centerPos.x;
			if (xOffset > _maxX)
				_maxX = xOffset;
			if (xOffset < _minX)
				_minX = xOffset;

			var zOffset = position.z - centerPos.z;
			if (zOffset > _maxZ)
				_maxZ = zOffset;
			if (zOffset < _minZ)
				_minZ = zOffset;
		}
	}
}

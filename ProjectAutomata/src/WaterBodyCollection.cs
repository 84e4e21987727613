/*
 * Maps tiles to water body ids, given out in order from 0, to answer whether two tiles share a
 * body.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class WaterBodyCollection
	{
		readonly IDictionary<int, int> _tileToWaterBodyId = new Dictionary<int, int>();

		int _waterBodyCount;
		
		public const int INVALID_ID = -1;

		public int AddWaterBody(IEnumerable<int> tiles) 
		{
			if (tiles == null) 
			{
				throw new ArgumentNullException(nameof(tiles));
			}
		
			foreach (var tile in tiles) 
			{
				// A tile already in a body is reassigned to the new one.
				_tileToWaterBodyId[tile] = _waterBodyCount;
			}

			// The current count is returned as the new id and then increased, so the first body
			// gets 0.
			return _waterBodyCount++;
		}

		public void Clear() 
		{
			_tileToWaterBodyId.Clear();
			_waterBodyCount = 0;
		}

		public Dictionary<int, List<int>> GetWaterBodies()
		{
			var result = new Dictionary<int, List<int>>();

			foreach (var pair in _tileToWaterBodyId) 
			{
				result.GetSafe(pair.Value).Add(pair.Key);
			}

			return result;
		}
		
		private int GetWaterBodyId(int tile) 
		{
			// Unknown tiles give INVALID_ID, so two tiles outside every body also compare as
			// connected.
			return !_tileToWaterBodyId.TryGetValue(tile, out var id) ? INVALID_ID : id;
		}

		public bool AreWaterTilesConnected(int tile, int otherTile)
		{
			return GetWaterBodyId(tile) == GetWaterBodyId(otherTile);
		}
	}
}

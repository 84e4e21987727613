/*
 * Decides whether a cached path should be recomputed after tile changes. It keeps a time-ordered
 * list of change records and checks whether any changed tile lies near enough to the path's
 * endpoints to matter. RegisterChange appends records, NeedsRebuild scans them from newest to
 * oldest, and Update disposes of records older than the persistence window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class FilteringRoadRebuildUpdate : IRoadRebuildUpdateStrategy
	{
		public class UpdateReason : IDisposable
		{
			public float time;

			public List<int> tiles;

			public UpdateReason(float time, List<int> tiles)
			{
				this.time = time;
				// The tile list comes from ListPool and goes back to it in Dispose, which Update
				// calls when the record expires.
				this.tiles = ListPool<int>.Get(tiles);
			}

			public void Dispose()
			{
				ListPool<int>.Return(tiles);
			}
		}

		private float _tileUpdateDelay;

		private float _updatePersistance;

		private float _lastTileUpdate;

		private float _roadCoefficient = 1f;

		private List<UpdateReason> _updateReasons = new List<UpdateReason>();

		public FilteringRoadRebuildUpdate(float tileUpdateDelay, float reasonPersistance, float roadCoefficient)
		{
			_tileUpdateDelay = tileUpdateDelay;
			_updatePersistance = reasonPersistance;
			_roadCoefficient = roadCoefficient;
		}

		public bool NeedsRebuild(CachedPath cachedPath)
		{
			// Skips a path that was not found, any check made within the delay after the latest
			// change, and a path computed after the latest change.
			if (!cachedPath.wasFound || _lastTileUpdate + _tileUpdateDelay > Time.unscaledTime || cachedPath.pathUpdateTime > _lastTileUpdate)
			{
				return false;
			}
			// Records are appended in time order, so walking from the end and stopping at the
			// first record older than the path visits only changes made since the path was
			// computed.
			for (int i = _updateReasons.Count - 1; i >= 0; i--)
			{
				UpdateReason updateReason = _updateReasons[i];
				if (updateReason.time < cachedPath.pathUpdateTime)
				{
					break;
				}
				// A record with no tiles counts as a change anywhere and forces a rebuild.
				if (updateReason.tiles.Count == 0)
				{
					return true;
				}
				foreach (int tile in updateReason.tiles)
				{
					int distanceFromOrigin = Tile.ManhattanDistance(tile, cachedPath.origin);
					int distanceToDestination = Tile.ManhattanDistance(tile, cachedPath.destination);
					// A tile counts as near when its scaled origin and destination distances
					// together are shorter than the path. For example, distances 4 and 6 with
					// coefficient 0.5 give 5, so a 12-tile path is rebuilt.
					if ((float)(distanceFromOrigin + distanceToDestination) * _roadCoefficient < (float)cachedPath.tiles.Count)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void RegisterChange(float time, List<int> tiles)
		{
			_lastTileUpdate = time;
			_updateReasons.Add(new UpdateReason(time, tiles));
		}

		public void Update()
		{
			while (_updateReasons.Count > 0 && Time.unscaledTime - _updateReasons[0].time > _updatePersistance)
			{
				_updateReasons[0].Dispose();
				_updateReasons.RemoveAt(0);
			}
		}
	}
}

/*
 * Periodically spawns a copy of a resource node on a random free tile near this object, where free
 * means not blocked for network building and holding no resource node. A counter is decremented at
 * each day end; when it reaches zero a spawn happens and the counter resets to spawnInterval, so
 * an interval of 3 spawns on every third day end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public class TreeSpawner : MonoBehaviour {
		[GameDataObjectProperty(typeof(ResourceNode))]
		public ResourceNode node;
		public int radius;
		public int spawnInterval;

		private int spawnCounter;

		private void Start() {
			spawnCounter = spawnInterval;
			ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
		}

		private void OnDayEnd(GameDate gd) {
			// An interval of zero or less spawns every day.
			if (--spawnCounter <= 0) {
				SpawnNode(node, GetEmptyTile());
				spawnCounter = spawnInterval;
			}
		}
		
		private readonly List<int> _emptyTiles = new List<int>();
		private int center = -1;
		
		private int GetEmptyTile() {
			center = Tile.GetIndex(transform.position);
			Vector2Int centerCoord = Tile.GetCoordinatesVector(center);
			float radiusSq = radius * radius;
			_emptyTiles.Clear();
			
			// Offsets run from -radius to radius-1, and the strict distance check keeps tiles
			// inside the circle; radius 3 scans a 6-by-6 block and keeps those with squared
			// distance under 9.
			for (int i = -radius; i < radius; ++i) {
				for (int j = -radius; j < radius; ++j) {
					int tile = Tile.GetIndex(centerCoord.x + i, centerCoord.y + j);

					if (Tile.DistanceSq(tile, center) < radiusSq && TileIsEmpty(tile)) {
						_emptyTiles.Add(tile);
					}
				}
			}
			
			return Utils.RandomItem(_emptyTiles, true);
		}

		private void SpawnNode(ResourceNode node, int tile) {
			// Rechecks that the tile is free and logs an error instead of spawning on an occupied
			// tile.
			if (!TileIsEmpty(tile)) {
				Debug.LogError($"Trying to spawn a new tree at a non-empty tile {tile}");
				return;
			}
			
			ResourceNode.Create(node, tile);
		}

		private bool TileIsEmpty(int tile) {
			return !ManagerBehaviour<World>.instance.block.IsBlocked(tile, BlockReason.CantBuildNetwork)
			       && ManagerBehaviour<World>.instance.resourceNodes.resourceNodes[tile]==null;
		}
		
		private void OnDestroy() {
			if (ManagerBehaviour<TimeManager>.instance) {
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
			}
			if (ManagerBehaviour<EventDispatcher>.instance) {
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<TileUpdateEvent>(this);
			}
		}
	}
}

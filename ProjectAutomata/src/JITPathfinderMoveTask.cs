/*
 * Moves a vehicle to a target connection tile with a path found only when the task starts. Start
 * picks a start tile on the vehicle's network, requests a path and stops the mover. Updates wait
 * until the path is ready, then issue the move with the target parking path, and keep running
 * while the mover is busy. The path object goes back to its pool when the task ends.
 */
namespace ProjectAutomata
{
	using System.Runtime.CompilerServices;
	using UnityEngine;

	public class JITPathfinderMoveTask : Task
	{
		/// <summary>
		/// Largest ring radius, in tiles, searched for a network tile. A radius of 10 covers a 21
		/// by 21 square around the vehicle.
		/// </summary>
		const int MAX_NETWORK_SEARCH_RADIUS = 10;

		public int _targetConnectionTile;
		private ReadOnlyList<Vector3> _targetParkingPath;
		private Building _targetBuilding;
		private bool _forceGhost;

		private Path _path;

		/// <summary>
		/// Set once Move has been issued, so later updates only watch the mover instead of moving
		/// again.
		/// </summary>
		private bool _startedMoving;

		public JITPathfinderMoveTask(int targetConnectionTile, ReadOnlyList<Vector3> targetParkingPath, Building targetBuilding, bool forceGhost = true)
		{
			_targetConnectionTile = targetConnectionTile;
			_targetParkingPath = targetParkingPath;
			_targetBuilding = targetBuilding;
			_forceGhost = forceGhost;
		}

		protected override void StartTask()
		{
			int startTile = FindSuitableStartTile();

			_path = vehicle.networkManager.vehiclePathfinder.FindPath(startTile, _targetConnectionTile);
			// The vehicle stays stopped while the path is pending, and UpdateTask issues the move
			// only once the path is ready.
			vehicle.mover.Stop();
		}

		public override void LoadedFromSavegame()
		{
			// A vehicle that is still moving after a load counts as started and moving, so no new
			// path is searched and no move is reissued. A vehicle that has stopped makes StartTask
			// run again.
			_isStarted = _startedMoving = vehicle.mover.isMoving;
		}

		protected override bool UpdateTask()
		{
			// This branch runs before the move is issued. It waits while the path is pending and
			// ends the task if no path was found.
			if (!vehicle.mover.isMoving && !_startedMoving)
			{
				if (_path.isReady)
				{
					if (!_path.wasFound)
					{
						// No path: the task ends with the vehicle stopped where it stood.
						return false;
					}
					var mover = vehicle.mover as AircraftMover;
					if (mover != null)
					{
						// Aircraft movers get the target building with no origin before the move
						// starts.
						mover.SetPathInformation(null, _targetBuilding);
					}
					vehicle.mover.Move(_path.tiles, _targetParkingPath);
					if (_forceGhost)
					{
						vehicle.GetComponent<VehicleLockOverride>()?.ForceDisableLocking();
					}
					_startedMoving = true;
				}
				// True keeps the task alive while the path is still being computed.
				return true;
			}
			// Once moving, the task ends when the mover is neither initializing nor moving.
			return vehicle.mover.isInitializingOrMoving;
		}

		protected override void EndTask()
		{
			// _path is null when StartTask was skipped, as after a load with the vehicle still
			// moving.
			if(_path != null)
			{
				Pathfinding.pathPool.Return(_path);
				_path = null;
			}
			base.EndTask();
		}

		private int FindSuitableStartTile()
		{
			int startTile = Tile.GetIndex(vehicle.transform.position);
			// If no network tile lies within the radius, the off-network tile is kept and the
			// pathfinder gets it as is.
			if (!vehicle.networkManager.At(startTile)) {
				int closestNetworkTile = FindClosestNetworkTile (startTile);
				if (Tile.IsValid (closestNetworkTile)) {
					startTile = closestNetworkTile;
				}
			}
			return startTile;
		}

		/// <summary>
		/// Scans square rings of growing radius r around the start and returns the first network
		/// tile met, or -1 if none. For r = 1 it checks rows z-1 and z+1 for x-1..x+1 (six tiles),
		/// then columns x-1 and x+1 at z only, eight tiles in all. Within a ring, this scan order
		/// decides which tile wins.
		/// </summary>
		private int FindClosestNetworkTile(int startTile)
		{
			int tileX, tileZ;
			Tile.GetCoordinates(startTile, out tileX, out tileZ);
			for (int r = 1; r <= MAX_NETWORK_SEARCH_RADIUS; r++)
			{
				for (int dx = -r; dx <= r; dx++)
				{
					int tile = Tile.GetIndex(tileX + dx, tileZ - r);
					if (NetworkAt(tile))
					{
						return tile;
					}
					tile = Tile.GetIndex(tileX + dx, tileZ + r);
					if (NetworkAt(tile))
					{
						return tile;
					}
				}
				// Skip the top and bottom tile of the square since they've been checked before
				for (int dx = -r + 1; dx < r; dx++)
				{
					int tile = Tile.GetIndex(tileX - r, tileZ + dx);
					if (NetworkAt(tile))
					{
						return tile;
					}
					tile = Tile.GetIndex(tileX + r, tileZ + dx);
					if (NetworkAt(tile))
					{
						return tile;
					}
				}
			}
			return -1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool NetworkAt(int tile)
		{
			// Validity is checked first, so At is only asked about valid indices near map edges.
			return Tile.IsValid(tile) && vehicle.networkManager.At(tile);
		}

	}
}

/*
 * Moves a truck along a waypoint path tile by tile, reserving tiles ahead through the traffic
 * locking manager and slowing toward the middle of the current tile when the next tile cannot be
 * entered. InitializeMovement joins the leaving, main and parking tile paths into waypoints.
 * OnPrecomputeWaypointPath then builds the per-tile lock list and per-tile travel lengths, and
 * ParallelFixedUpdate walks both lists by _currentTileIndex. Each step under _updateLock advances
 * tile and waypoint progress together, unlocks the current tile once past a fraction of it, locks
 * ahead on every tile change and interpolates the pose. UnlockRemaining releases tiles when
 * movement stops or VehicleLockOverride disables locking, and the lock list is flattened into int
 * triples for savegames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProjectAutomata;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class TruckMover : WaypointMover
	{
		/// <summary>
		/// Passed with smoothness to PathHelper.InsertTurningWaypoint when the waypoint path is
		/// built.
		/// </summary>
		public float cornerTurnDistance = 0.6f;
		public float smoothness = 3F;
		/// <summary>
		/// Fraction of the current tile's length after which that tile is unlocked. A stopping
		/// truck aims at 0.5 of the tile, so a minimum above 0.5 keeps a waiting truck's own tile
		/// locked.
		/// </summary>
		[Range(0.51f, 1f)]
		public float unlockThreshold = 0.7f;
		/// <summary>
		/// One entry per tile on the path (tile, layer, quadrants), indexed by _currentTileIndex
		/// alongside _tilePathLengthLookup.
		/// </summary>
		private List<LockInfo> _lockInfo = new List<LockInfo>();
		[SavegameSerialized]
		private List<float> _tilePathLengthLookup = new List<float>();
		[SavegameSerialized]
		private bool _stoppingOrStopped = true;
		private ConnectivityNetworkLayer _layer = null;
		private VehicleLockOverride _lockOverride = null;
		[SavegameSerialized]
		private int _currentTileIndex = 0;
		[SavegameSerialized]
		private float _tileProgress = 0;
		[SavegameSerialized]
		private int _currentWaypoint = 0;
		[SavegameSerialized]
		private float _waypointProgress = 0;
		[SavegameSerialized]
		private int _lockedTileCount = 0;
		/// <summary>
		/// Guards the threshold unlock so each tile is unlocked only once.
		/// </summary>
		private bool _currentTileUnlocked = false;

		//Savegame serialization data
		[SavegameSerialized]
		public int[] _savegameLockData = null;

		public ConnectivityNetwork network
		{
			get { return (ConnectivityNetwork)networkManager; }
		}

		/// <summary>
		/// Tiles already passed plus distance into the current tile, divided by the tile count.
		/// Example: 2 of 4 tiles moved with _tileProgress 0.5 gives 0.5 + 0.125 = 0.625.
		/// </summary>
		public override float progress
		{
			get
			{
				// Avoids dividing by a zero tile count.
				if (tilePath == null || tilePath.Count == 0)
					return 0;

				return (float)tilesMovedCount / tilePath.Count + _tileProgress / tilePath.Count;
			}
		}

		public override void Awake()
		{
			base.Awake();
			_lockOverride = GetComponent<VehicleLockOverride>();
			// Lets a locking switch-off release held tiles at once; OnDestroy removes the handler.
			_lockOverride.disableLockingChanged += OnDisableLockingChanged;
			_layer = network.realityLayer;
		}

		public override void OnDestroy()
		{
			if (_lockOverride)
				_lockOverride.disableLockingChanged -= OnDisableLockingChanged;

			base.OnDestroy();
		}

		/// <summary>
		/// Only the switch-off acts here; locks are taken again by LockAhead on later tile checks.
		/// </summary>
		private void OnDisableLockingChanged(bool disableLocking)
		{
			if (disableLocking)
				UnlockRemaining();
		}

		protected override void ResetState()
		{
			lock (_updateLock)
			{
				base.ResetState();
				_lockInfo.Clear();
				_tilePathLengthLookup.Clear();
				// Without a GameParametersManager instance the null-conditional chain yields null
				// and the flag falls back to false.
				_stoppingOrStopped = ManagerBehaviour<GameParametersManager>.instance?.difficulty.traffic ?? false;
				_currentTileIndex = 0;
				_tileProgress = 0;
				_currentWaypoint = 0;
				_waypointProgress = 0;
				_lockedTileCount = 0;
				_currentTileUnlocked = false;
				_lockOverride.ResetState();
			}
		}

		public override void ParallelFixedUpdate()
		{
			if (!_isMoving)
				return;

			lock (_updateLock)
			{
				if (!_lockOverride.disableLocking)
				{
					// The current tile is passed as both previous and new tile, unlike the call in
					// OnMovedToNewTile.
					int currentTile = _lockInfo[_currentTileIndex].tile;
					_lockOverride.UpdateLockOverride(currentTile, currentTile, _currentTileIndex, _lockInfo);
				}

				var lockingManager = ManagerBehaviour<TrafficManager>.instance.lockingManager;
				float dt = _movementManager.deltaTime;

				// Each pass consumes part of dt, ending at the tile end, the stop point or a
				// waypoint-path end.
				while (dt > 0)
				{
					//Account for starting on a tile
					if (_currentTileIndex == 0 && _lockInfo.Count > 1)
					{
						var firstLockData = _lockInfo[1];
						// On the first tile the truck stays put this frame when tile 1 is refused;
						// the break still reaches the pose update below.
						if (!(_lockOverride.disableLocking || lockingManager.CanEnter(vehicle, firstLockData.tile, firstLockData.layer, firstLockData.quadrants)) &&
							StopIfCannotEnterNextTile(firstLockData))
							break;
					}

					//Account for additional connections eg. road changes while driving
					if (_currentTileIndex < _lockInfo.Count - 1)
						StopIfCannotEnterNextTile(_lockInfo[_currentTileIndex + 1]);

					//Get tile progress
					float tileLength = _tilePathLengthLookup[_currentTileIndex];
					// While stopping the target is the tile middle. Example: length 1, progress
					// 0.2 gives 0.3 left and a speed factor of 0.6; past the middle the distance
					// goes negative and the zero-travel check below holds the truck in place.
					float remainingTileDistance = (_stoppingOrStopped ? 0.5f * tileLength : tileLength) - _tileProgress;
					UpdateSpeed(dt, 2 * remainingTileDistance / tileLength);

					// With zero speed the quotient is infinite or NaN, the clamp below picks dt,
					// and travel becomes 0.
					float travelTime = remainingTileDistance / _currentMovementSpeed;
					travelTime = (travelTime < dt ? travelTime : dt);
					dt -= travelTime;

					float travel = _currentMovementSpeed * travelTime;

					//Escape if very low speed
					if (Mathf.Approximately(travel, 0) || travel < 0)
						break;

					// Without this exit a truck parked at its stop point would keep spinning
					// through the loop.
					_tileProgress += travel;

					//Compare to tile length
					{
						// Example: tile length 1.2 and threshold 0.7 unlock the tile once progress
						// passes 0.84.
						if (!_currentTileUnlocked && _tileProgress > unlockThreshold * tileLength)
						{
							lockingManager.Unlock(vehicle, _lockInfo[_currentTileIndex].tile, (int)_lockInfo[_currentTileIndex].layer);
							_currentTileUnlocked = true;
						}

						//Check waypoint progress
						while (travel > 0)
						{
							// Spreads this step's travel over waypoint segments, carrying any
							// overshoot into the next segment.
							float waypointLength = waypointPath.GetSegmentLength(_currentWaypoint);
							float level = waypointLength - _waypointProgress;
							float x = (travel < level ? travel : level);
							_waypointProgress += x;
							travel -= x;

							//Compare to waypoint length
							if (Mathf.Approximately(_waypointProgress, waypointLength) || _waypointProgress > waypointLength)
							{
								_waypointProgress -= waypointLength;
								// Running off the last waypoint ends movement before the pose
								// update.
								if (++_currentWaypoint == waypointPath.count)
								{
									Stop();
									return;
								}
							}
						}

						//Tile completed
						if (Mathf.Approximately(_tileProgress, tileLength) || _tileProgress > tileLength)
						{
							// Leftover progress carries into the next tile; the lock count drops
							// for the finished tile before LockAhead tops up the window.
							if (++_currentTileIndex == _lockInfo.Count)
							{
								Stop();
								return;
							}
							_tileProgress -= tileLength;
							_lockedTileCount--;
							_currentTileUnlocked = false;
							LockAhead(ManagerBehaviour<TrafficManager>.instance.lockAheadAmount);
							var lastLockData = _lockInfo[_currentTileIndex - 1];
							var newLockData = _lockInfo[_currentTileIndex];
							OnMovedToNewTile(lastLockData.tile, lastLockData.layer, newLockData.tile, newLockData.layer);
						}
					}
				}

				//Set position and normal from waypoint progress
				UnityEngine.Vector3 from, to;
				UnityEngine.Quaternion fromOrientation, toOrientation;
				float segmentLength;
				waypointPath.ReadSegmentInfo(_currentWaypoint, out from, out to, out fromOrientation, out toOrientation, out segmentLength);

				// Fraction along the current segment used to lerp both position and orientation.
				float t = _waypointProgress / segmentLength;
				position.x = from.x + t * (to.x - from.x);
				position.y = from.y + t * (to.y - from.y);
				position.z = from.z + t * (to.z - from.z);
				rotation = UnityEngine.Quaternion.Lerp(fromOrientation, toOrientation, t);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void UpdateSpeed(float dt, float normalizedRemainingProgress)
		{
			float desiredSpeed = GetMaxSpeed();
			if (_stoppingOrStopped)
			{
				// Scales the target by the remaining share of the distance to the middle, floored
				// at 0.01 so the truck still creeps to its stop point.
				desiredSpeed *= normalizedRemainingProgress;
				desiredSpeed = (desiredSpeed > 0.01f ? desiredSpeed : 0.01f);
			}

			float diff = desiredSpeed - _currentMovementSpeed;
			float absDiff = (diff > 0 ? diff : -diff);

			//Close enough
			if (absDiff < 0.01f)
			{
				_currentMovementSpeed = desiredSpeed;
				return;
			}

			float speedDelta = diff * vehicle.acceleration * dt;
			if ((speedDelta > 0 ? speedDelta : -speedDelta) > absDiff)
				speedDelta = diff;

			_currentMovementSpeed += speedDelta;
			_currentMovementSpeed = (_currentMovementSpeed > 0 ? _currentMovementSpeed : 0);
			_currentMovementSpeed = (_currentMovementSpeed < desiredSpeed ? _currentMovementSpeed : desiredSpeed);
		}

		/// <summary>
		/// Tops up locks, then sets the stopping flag only when locking is on and entry is refused;
		/// an allowed entry clears the flag, so a waiting truck accelerates again.
		/// </summary>
		private bool StopIfCannotEnterNextTile(LockInfo lockInfo)
		{
			LockAhead(ManagerBehaviour<TrafficManager>.instance.lockAheadAmount);
			_stoppingOrStopped =
				!_lockOverride.disableLocking &&
				!ManagerBehaviour<TrafficManager>.instance.lockingManager.CanEnter(vehicle, lockInfo.tile, lockInfo.layer, lockInfo.quadrants);
			return _stoppingOrStopped;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected override float GetMaxSpeed()
		{
			float value = base.GetMaxSpeed();

			// Driving without locks is slowed by the override's movementPenalty.
			if (_lockOverride.disableLocking)
				value *= _lockOverride.movementPenalty;

			return value;
		}

		protected override void OnMovedToNewTile(int lastTile, byte lastLayer, int newTile, byte newLayer)
		{
			base.OnMovedToNewTile(lastTile, lastLayer, newTile, newLayer);
			// The override is told about the tile change first, so it can switch locking off
			// before the check below.
			_lockOverride.UpdateLockOverride(lastTile, newTile, _currentTileIndex, _lockInfo);

			if (_lockOverride.disableLocking)
				UnlockRemaining();
		}

		protected override void OnMovementStop()
		{
			base.OnMovementStop();

			//Don't unlock if deserializing, will unlock with incorrect data
			if (ManagerBehaviour<TrafficManager>.instance)
				UnlockRemaining();
		}

		/// <summary>
		/// Reserves tiles ahead of the current one. Example: lockAheadAmount 3 with 2 tiles held
		/// gives lockAhead 2, and the loop runs from current+2 up to current+3 exclusive. The end
		/// bound is recomputed each pass, so every intersection met extends it by one.
		/// </summary>
		private void LockAhead(int lockAhead)
		{
			//Don't lock at all if locking disabled
			if (_lockOverride.disableLocking)
				return;

			//Account for already locked tiles
			lockAhead -= _lockedTileCount - 1;

			//Escape if nothing to lock
			if (lockAhead <= 0)
				return;

			var lockingManager = ManagerBehaviour<TrafficManager>.instance.lockingManager;
			bool beganExclusiveAccess = false;
			int intersectionEntry = -1;

			//Lock ahead
			for (int elem = _currentTileIndex + _lockedTileCount, lockCount = _lockInfo.Count;
				elem < (_currentTileIndex + lockAhead + 1 < lockCount ? _currentTileIndex + lockAhead + 1 : lockCount);
				++elem)
			{
				var lockData = _lockInfo[elem];

				//Always only lock intersections in exclusive access using CanLock and return if fails
				if (lockData.layer == 0 && //Layer 0 is always road
					_layer.IsIntersection(lockData.tile) &&
					elem < lockCount - 1) //Lock last tile even if intersection, otherwise we could stop in the intersection
				{
					if (intersectionEntry < 0)
					{
						intersectionEntry = elem;
						lockingManager.BeginExclusiveAccess();
						beganExclusiveAccess = true;
					}

					++lockAhead; //Increase lock ahead amount according to how many intersection along the way

					if (!lockingManager.CanLock(vehicle, lockData.tile, lockData.layer, lockData.quadrants))
					{
						lockingManager.EndExclusiveAccess();
						return;
					}
				}
				else
				{
					// A refused tile ends the lock-ahead; the tiles already locked stay held.
					if (!lockingManager.TryLock(vehicle, lockData.tile, lockData.layer, lockData.quadrants))
					{
						if (beganExclusiveAccess)
							lockingManager.EndExclusiveAccess();

						return;
					}

					++_lockedTileCount;

					//Lock intersections that we could walk through as a block
					if (intersectionEntry >= 0)
					{

						// Locks the pending intersection tiles backwards from the tile just
						// locked. Example: entry 5 and elem 8 lock tiles 7, 6 and 5.
						for (int elemInter = elem - intersectionEntry, i = 0; i < elemInter; ++i)
						{
							var intersectionData = _lockInfo[elem - i - 1];

							if (!lockingManager.TryLock(vehicle, intersectionData.tile, intersectionData.layer, intersectionData.quadrants))
								Debug.LogError("Race condition caused failure when locking ahead intersections!");

							// Counted even if TryLock failed, so the count still includes the
							// whole run.
							++_lockedTileCount;
						}

						intersectionEntry = -1;
						lockingManager.EndExclusiveAccess();
						beganExclusiveAccess = false;
					}
				}
			}
		}

		/// <summary>
		/// Releases every tile from the current index to the path end inside exclusive access,
		/// whether or not each was locked, then zeroes the held count.
		/// </summary>
		private void UnlockRemaining()
		{
			var lockingManager = ManagerBehaviour<TrafficManager>.instance.lockingManager;
			lockingManager.BeginExclusiveAccess();

			for (int elem = _currentTileIndex; elem < _lockInfo.Count; ++elem)
			{
				var lockData = _lockInfo[elem];
				lockingManager.Unlock(vehicle, lockData.tile, lockData.layer);
			}

			lockingManager.EndExclusiveAccess();
			_lockedTileCount = 0;
		}

		protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<UnityEngine.Vector3> leavingPath, ReadOnlyList<UnityEngine.Vector3> parkingPath)
		{
			// The joined path is a pooled list, returned once the waypoints are built from it.
			var newPath = ListPool<int>.Get();
			ConcatenatePaths(newPath);
			InitializeWaypointPath(newPath);
			ListPool<int>.Return(newPath);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ConcatenatePaths(List<int> path)
		{
			//Leaving path first
			if (leavingPath)
			{
				// Leaving and parking paths hold world positions converted to tile indices;
				// tilePath already holds indices.
				for (int i = 0, c = leavingPath.count; i < c; ++i)
					path.Add(Tile.GetIndex(leavingPath[i]));
			}

			//Construction is second
			for (int i = 0, c = tilePath.Count; i < c; ++i)
				path.Add(tilePath[i]);

			//Parking path is last
			if (parkingPath)
			{
				for (int i = 0, c = parkingPath.count; i < c; ++i)
					path.Add(Tile.GetIndex(parkingPath[i]));
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void InitializeWaypointPath(List<int> path)
		{
			var data = ListPool<PathHelper.WaypointTileData>.Get();
			var positions = ListPool<Vector3>.Get();

			// The loops below mark the first leavingPath.count and last parkingPath.count entries
			// of data, matching where ConcatenatePaths placed those paths.
			PathHelper.GenerateWaypointData(path, network, tunnelBridgeModule, oneWayModule, data);

			//If drive can use one way connections
			bool usesOneWayOrigin, usesOneWayDestination;
			UsesOneWayConnections(out usesOneWayOrigin, out usesOneWayDestination);

			if (usesOneWayOrigin)
			{
				//Leaving path is at the beginning
				for (int d = 0, leaveCount = leavingPath.count; d < leaveCount; ++d)
				{
					var ddata = data[d];
					ddata.isOneWay = true;
					data[d] = ddata;
				}
			}

			if (usesOneWayDestination)
			{
				//Parking path is at the end
				for (int d = data.Count - parkingPath.count; d < data.Count; ++d)
				{
					var ddata = data[d];
					ddata.isOneWay = true;
					data[d] = ddata;
				}
			}

			// Chooses lanes, turns tiles into positions, inserts corner waypoints, merges
			// near-duplicate points, then adds them with default rotations that
			// ComputeOrientations fills in.
			PathHelper.ChooseLanes(data, network, ManagerBehaviour<GameParametersManager>.instance.world.lane, parkingPath.count);
			PathHelper.GeneratePositions(data, positions);
			PathHelper.InsertTurningWaypoint(positions, cornerTurnDistance, false, smoothness);
			PathHelper.MergeClumps(positions, null, 0.01f, 1f);

			for (int i = 0; i < positions.Count; ++i)
				waypointPath.Add(positions[i], default(UnityEngine.Quaternion));

			waypointPath.ComputeOrientations(false, false);

			ListPool<PathHelper.WaypointTileData>.Return(data);
			ListPool<Vector3>.Return(positions);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void UsesOneWayConnections(out bool origin, out bool destination)
		{
			origin = destination = false;

			// Jobs that are not land transport use no one-way connections.
			var landJob = vehicle.activeJob as LandTransportJob;
			if (landJob == null)
				return;

			bool goingHome = vehicle.IsGoingHome();
			// Going home runs the trip in reverse, so origin and destination flags swap.
			origin = (goingHome ? landJob.destinationOneWay : landJob.originOneWay);
			destination = (goingHome ? landJob.originOneWay : landJob.destinationOneWay);
		}

		protected override void OnPrecomputeWaypointPath(WaypointPath waypointPath)
		{
			//Set lock info
			_lockInfo.Clear();
			// Order matters: the length lookup and the override both read the fresh lock list.
			ManagerBehaviour<TrafficManager>.instance.CalculatePathQuadrants(this.waypointPath, tilePath, tunnelBridgeModule, _lockInfo);
			InitializeTileLengthLooup();
			_lockOverride.Initialize(_lockInfo, leavingPath.count, parkingPath.count);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void InitializeTileLengthLooup()
		{
			//Previous position
			Vector3 lastPos;
			Quaternion lastRot;
			waypointPath.GetWaypoint(0, out lastPos, out lastRot);
			//Go from quadrant position to exit position and sum along the way
			int tile = Tile.GetIndex(lastPos);
			float currentTileLength = 0.0f;

			for (int i = 1; i < waypointPath.count; ++i)
			{
				Vector3 pos;
				Quaternion rot;
				float segmentLength;
				waypointPath.ReadSegmentInfo(i - 1, out pos, out lastPos, out rot, out lastRot, out segmentLength);

				//Same tile, commit position
				int nextTile = Tile.GetIndex(lastPos);
				if (tile == nextTile)
				{
					currentTileLength += segmentLength;
				}
				else
				{
					//Different tile, stop at tile edge
					//Intersect tile edge
					float newSegmentLength = 0.0f;
					var plane = new Plane();
					byte direction = Tile.GetDirection(tile, nextTile);
					int x, y;
					Tile.GetCoordinates(tile, out x, out y);

					// Directions 0 and 2 cross along z, and 1 and 3 along x; the signs place the
					// plane on the side facing the next tile.
					switch (direction)
					{
						case 0:
						case 2:
							plane.normal = (direction == 0 ? Vector3.forward : Vector3.back);
							plane.distance = (y + 0.501f * (direction == 0 ? -1 : 1)) * (direction == 0 ? -1 : 1);
							break;
						case 1:
						case 3:
							plane.normal = (direction == 1 ? Vector3.left : Vector3.right);
							plane.distance = (x + 0.501f * (direction == 1 ? 1 : -1)) * (direction == 1 ? 1 : -1);
							break;
					}
					var ray = new Ray(pos, lastPos - pos);
					float rayDistance;
					plane.Raycast(ray, out rayDistance);
					newSegmentLength = (ray.GetPoint(rayDistance) - pos).magnitude;

					float nextDistance = segmentLength - newSegmentLength;
					_tilePathLengthLookup.Add(currentTileLength + newSegmentLength);
					currentTileLength = nextDistance;

					tile = nextTile;
				}
			}

			// The last tile has no crossing, so its accumulated length is added after the loop.
			_tilePathLengthLookup.Add(currentTileLength);
		}

		//Serialize to savegame
		public override void OnSavegameSerialize()
		{
			base.OnSavegameSerialize();
			// Quadrants and layer are bytes widened to int; AfterSavegameLoad casts them back.
			_savegameLockData = new int[_lockInfo.Count * 3];

			for (int i = 0; i < _lockInfo.Count; ++i)
			{
				int elem = i * 3;
				_savegameLockData[elem] = _lockInfo[i].tile;
				_savegameLockData[elem + 1] = _lockInfo[i].quadrants;
				_savegameLockData[elem + 2] = _lockInfo[i].layer;
			}
		}

		//Deserialize from savegame
		public override void AfterSavegameLoad()
		{
			// Rebuilt before calling base so _lockInfo is filled when the base load logic runs.
			_lockInfo.Clear();
			int count = _savegameLockData.Length / 3;
			for (int i = 0; i < count; ++i)
			{
				int elem = i * 3;
				_lockInfo.Add(new LockInfo()
				{
					tile = _savegameLockData[elem],
					quadrants = (byte)_savegameLockData[elem + 1],
					layer = (byte)_savegameLockData[elem + 2]
				});
			}
			base.AfterSavegameLoad();
		}
	}
}

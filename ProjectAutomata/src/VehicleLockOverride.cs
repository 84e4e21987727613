using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Start and Parking Behaviours trigger this when they start their behaviour.
	/// The checks are ORed, meaning if a vehicle enters any of these states then the override gets disabled.
	/// 
	/// If maxIdleDays is exceeded, lock will still be disabled, but Start and Parking Behaviours are not required to set this behaviour monobehaviour's state.
	/// </summary>
	[SavegameEntityComponent]
	public class VehicleLockOverride : VehicleBehaviour, IVehicleMainThreadUpdate
	{
		/// <summary>
		/// Reads from the saved disableLocking flag and the path bounds; traffic settings and the
		/// heatmap are looked up again in Start.
		/// </summary>
		public float movementPenalty = 0.1f;

		public int maxIdleDays = 7;

		public event Action<bool> disableLockingChanged;

		[SavegameSerialized]
		public bool disableLocking = false;

		[SavegameSerialized]
		private int _tilePathStart;

		[SavegameSerialized]
		private int _tilePathEnd;

		private bool _disableLockingChangedThisFrame = false;

		/// <summary>
		/// Key is the direction from the previous tile shifted into the high nibble, ORed with the
		/// target quadrant mask, e.g. 60 is 3 &lt;&lt; 4 | 12. Any other combination gives NONE.
		/// </summary>
		private static Dictionary<byte, DriveLaneSide> _laneMap = new Dictionary<byte, DriveLaneSide>
		{
			// previoustile.direction << 4 | targetquadrant

			// +Z
			{ 60, DriveLaneSide.RIGHT_HANDED },
			{ 51, DriveLaneSide.LEFT_HANDED },

			// +X
			{ 19, DriveLaneSide.RIGHT_HANDED },
			{ 28, DriveLaneSide.LEFT_HANDED },

			// -Z
			{ 42, DriveLaneSide.RIGHT_HANDED },
			{ 37, DriveLaneSide.LEFT_HANDED },

			// -X
			{  5, DriveLaneSide.RIGHT_HANDED },
			{ 10, DriveLaneSide.LEFT_HANDED },
		};

		private TrafficHeatmapManager _heatmap;

		private OneWayTraversabilityModule _oneWayModule;

		private ConnectivityNetworkLayer _reality;

		private float _maxIdleSeconds;

		private bool _trafficDisabled;

		private VehicleLockOverrideVisuals _visuals;

		private DriveLaneSide _defaultLane;

		private void Start()
		{
			_heatmap = TrafficHeatmapManager.instance;

			var connectivityNetwork = World.Networks.GetNetwork(vehicle.networkName) as ConnectivityNetwork;

			if(connectivityNetwork)
			{
				_reality = connectivityNetwork.realityLayer;
				_oneWayModule = _reality.GetModule<OneWayTraversabilityModule>();
			}

			// Converts the idle limit into the seconds used by the heatmap, e.g. 7 days at 60
			// seconds per day gives 420.
			_maxIdleSeconds = maxIdleDays * TimeManager.instance.secondsPerDay;

			_trafficDisabled = !GameParametersManager.instance.difficulty.traffic;

			_defaultLane = GameParametersManager.instance.world.lane;

			_visuals = GetComponent<VehicleLockOverrideVisuals>();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Initialize(List<LockInfo> pathLockInfo, int leavingPathLength, int parkingPathLength)
		{
			if(_trafficDisabled)
				return;

			// this is the actual movement placing the vehicle on the first tile, not the lock state
			_tilePathStart = leavingPathLength;

			// this is the actual movement continuing to nextTile, not the lock state
			_tilePathEnd = pathLockInfo.Count - 1 - parkingPathLength;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ResetState()
		{
			if(!_trafficDisabled)
				SetDisableLocking(false);
		}

		/// <summary>
		/// Does nothing once locking is already off; ResetState must turn it back on.
		/// </summary>
		public void UpdateLockOverride(int lastTile, int newTile, int currentPathIndex, List<LockInfo> lockInfo)
		{
			if(_trafficDisabled || disableLocking)
				return;

			// Off-network tiles in the driving part of the path turn locking off at once, unless
			// the vehicle is in a tunnel.
			var disable = currentPathIndex >= _tilePathStart && currentPathIndex <= _tilePathEnd && !vehicle.mover.isInTunnel && !_reality.At(newTile);
			var oneWay = false;
			var alwaysOff = false;

			if(!disable)
			{
				// moving to intersection, delay by 1 if going the wrong way on one-way
				var delay = 0;

				// The last path entry has no next tile, so there is no one-way delay.
				if(currentPathIndex < lockInfo.Count - 1)
				{
					var nextLayer = lockInfo[currentPathIndex].layer;

					if(_oneWayModule.IsOneWayTile(newTile, nextLayer) && _oneWayModule.GetOneWayDirection(newTile, nextLayer) == 0)
						delay = 1;
				}

				var offsetIndex = currentPathIndex + delay;
				var moveFromTile = lockInfo[offsetIndex].tile;
				// At the end of the path the lookahead falls back to the current entry, so
				// moveFromTile equals moveToTile and no one-way check runs.
				var nextLockInfo = offsetIndex < lockInfo.Count - 1 ? lockInfo[offsetIndex + 1] : lockInfo[currentPathIndex];
				var moveToTile = nextLockInfo.tile;

				// move to a one way will set the oneWay bool. only turn off traffic if the vehicle is going to drive on the one way
				// directions are relative to adjacent tile
				if(moveFromTile != moveToTile && _oneWayModule.IsOneWayTile(moveToTile, nextLockInfo.layer))
					oneWay = (_oneWayModule.GetOneWayDirection(moveToTile, nextLockInfo.layer) & (byte) (1 << Tile.GetDirection(moveToTile, moveFromTile))) != 0;

				if(!oneWay)
				{
					// Uses the heat under the tile just left, so a vehicle stuck there longer than
					// the limit drops its locking.
					alwaysOff = _heatmap.GetIdleTime(lastTile) > _maxIdleSeconds;

					if(!alwaysOff)
					{
						// Looks only lockAheadAmount entries ahead, capped at the path length.
						var scanRange = Mathf.Min(currentPathIndex + TrafficManager.instance.lockAheadAmount, lockInfo.Count);
						var scanIndex = currentPathIndex;

						while(scanIndex < scanRange)
						{
							var chosenLane = GetChosenLane(lockInfo, scanIndex);

							// Intersections and lanes without a map entry are skipped.
							if(!_reality.IsIntersection(lockInfo[scanIndex].tile) && chosenLane != DriveLaneSide.NONE)
							{
								var requiredLane = GetRequiredLane(lockInfo, scanIndex, chosenLane);
								disable = requiredLane != chosenLane;

								if(disable)
									break;
							}

							scanIndex++;
						}
					}
				}
			}

			if(disable || oneWay || alwaysOff)
			{
				SetDisableLocking(true);
				// Resets the heat so the next vehicle on this tile does not inherit the idle time.
				_heatmap.ResetIdleTime(lastTile);
			}
		}

		private DriveLaneSide GetChosenLane(List<LockInfo> lockInfo, int lockIndex)
		{
			// check lane for edge cases right at the start and end, reachability already ensures that driving in theory works
			if(lockIndex == 0 || lockIndex == lockInfo.Count - 1)
				return _defaultLane;

			// does only check road-to-road lanes, cycle lanes are  not checked, will return NONE in that case
			// direction from tile N-1, quadrant from tile N (bc vehicle could crash between tile N--1 and N)
			// direction : shift to byte 0b0000 XXXX .... FROM previous tile TO this tile
			// quadrant : byte 0b1111 .... TO this tile quadrant
			var key = (byte) (Tile.GetDirection(lockInfo[lockIndex - 1].tile, lockInfo[lockIndex].tile) << 4 | lockInfo[lockIndex].quadrants);

			return !_laneMap.TryGetValue(key, out var lane) ? DriveLaneSide.NONE : lane;
		}

		private DriveLaneSide GetRequiredLane(List<LockInfo> lockInfo, int lockIndex, DriveLaneSide chosenLane)
		{
			// default lane on two-way roads or road->cycle->road in either world lane orientation
			if(!_oneWayModule.IsOneWayTile(lockInfo[lockIndex].tile, lockInfo[lockIndex].layer))
				return _defaultLane;

			// on the one way, return the already chosen lane
			return chosenLane;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ForceDisableLocking()
		{
			if(!_trafficDisabled)
				SetDisableLocking(true);
		}

		/// <summary>
		/// Handlers and heatmap changes run here on the main thread, because SetDisableLocking may
		/// be called from the parallel vehicle update.
		/// </summary>
		public void MainThreadUpdate()
		{
			if(_disableLockingChangedThisFrame)
			{
				_disableLockingChangedThisFrame = false;

				if(disableLocking)
					_heatmap.DeregisterFromHeatmap(vehicle.transform);

				disableLockingChanged?.Invoke(disableLocking);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SetDisableLocking(bool value)
		{
			if(disableLocking != value)
			{
				disableLocking = value;
				_disableLockingChangedThisFrame = true;
			}
		}

		/// <summary>
		/// Reapplies the loaded state to listeners such as the faded visuals.
		/// </summary>
		public void AfterSavegameLoad()
		{
			disableLockingChanged?.Invoke(disableLocking);
		}
	}
}

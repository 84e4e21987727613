/*
 * Tracks which vehicle holds each quarter of every tile on three layers, storing vehicle ids in a
 * flat LockState array where 0 marks a free slot. While enabled is false, the lock operations and
 * queries return early with a fixed answer. Otherwise, queries run under the read lock and
 * mutations under the write lock, and each mutation raises onLockChangeEvent after writing the
 * state back. For saving, non-empty entries are packed into a dictionary keyed by layer and tile.
 * Loading unpacks them into a fresh array and drops locks of vehicles that are no longer present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class LockingManager
	{
		[SavegameSerialized]
		private int _size;

		public int size => _size;

		public delegate void LockChange(int tile, int layer);

		public event LockChange onLockChangeEvent;

		/// <summary>
		/// Indexed by GetLockStateIndex; stays null after the parameterless constructor until
		/// OnSavegameDeserialize allocates it.
		/// </summary>
		private LockState[] _lockState;

		/// <summary>
		/// One slot per quadrant, each holding the owning vehicle id or 0 when free; in a quadrant
		/// mask bit 0 selects x, bit 1 y, bit 2 z and bit 3 w, and higher bits are ignored.
		/// </summary>
		[Serializable]
		public struct LockState
		{
			public ushort x;
			public ushort y;
			public ushort z;
			public ushort w;
		}

		private bool _enabled;

		public bool enabled
		{
			get => _enabled;
			set => _enabled = value;
		}

		[SavegameSerialized]
		private Dictionary<uint, LockState> _savegameLockState;

		/// <summary>
		/// Recursion is allowed so a thread already holding the write lock, through
		/// BeginExclusiveAccess or the tile-wide Unlock, can still call methods that enter it
		/// again.
		/// </summary>
		private ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public LockingManager(int size)
		{
			_size = size;
			AllocateLockState();
		}

		public LockingManager()
		{
			// nothing to do here
		}

		/// <summary>
		/// Claims the masked slots without checking their current owner, so another vehicle's id is
		/// overwritten; TryLock is the checking variant.
		/// </summary>
		public void Lock(Vehicle vehicle, int tile, int layer, byte quadrant)
		{
			if(!_enabled)
				return;

			_readWriteLock.EnterWriteLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];

			if(GetBit(quadrant, 0))
				tileState.x = vehicle.id;

			if(GetBit(quadrant, 1))
				tileState.y = vehicle.id;

			if(GetBit(quadrant, 2))
				tileState.z = vehicle.id;

			if(GetBit(quadrant, 3))
				tileState.w = vehicle.id;

			// tileState is a struct copy, so the changes only take effect once written back here.
			_lockState[index] = tileState;
			_readWriteLock.ExitWriteLock();
			// Raised after ExitWriteLock, so handlers run without this call's write lock held.
			onLockChangeEvent?.Invoke(tile, layer);
		}

		/// <summary>
		/// Clears every slot on this tile and layer that holds the vehicle's id, whatever the
		/// quadrant; slots of other vehicles stay untouched.
		/// </summary>
		public void Unlock(Vehicle vehicle, int tile, int layer)
		{
			if(!_enabled)
				return;

			_readWriteLock.EnterWriteLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];

			if(tileState.x == vehicle.id)
				tileState.x = 0;

			if(tileState.y == vehicle.id)
				tileState.y = 0;

			if(tileState.z == vehicle.id)
				tileState.z = 0;

			if(tileState.w == vehicle.id)
				tileState.w = 0;

			_lockState[index] = tileState;
			_readWriteLock.ExitWriteLock();
			onLockChangeEvent?.Invoke(tile, layer);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Unlock(Vehicle vehicle, int tile)
		{
			if(!_enabled)
				return;

			_readWriteLock.EnterWriteLock();

			// Covers layers 0 to 2, the three that GetLockStateIndex reserves per tile; each inner
			// call re-enters the write lock recursively and raises its own change event.
			for(var i = 0; i < 3; i++)
				Unlock(vehicle, tile, i);

			_readWriteLock.ExitWriteLock();
		}

		/// <summary>
		/// True when every masked slot is free or already owned by the vehicle; a mask of 0 returns
		/// true.
		/// </summary>
		public bool CanLock(Vehicle vehicle, int tile, int layer, byte quadrant)
		{
			if(!_enabled)
				return true;
			
			_readWriteLock.EnterReadLock();
			var stateIndex = GetLockStateIndex(tile, layer);
			var tileState = _lockState[stateIndex];
			var vehicleId = vehicle.id;

			if(GetBit(quadrant, 0))
			{
				if(tileState.x != vehicleId && tileState.x != 0)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 1))
			{
				if(tileState.y != vehicleId && tileState.y != 0)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 2))
			{
				if(tileState.z != vehicleId && tileState.z != 0)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 3))
			{
				if(tileState.w != vehicleId && tileState.w != 0)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			_readWriteLock.ExitReadLock();

			return true;
		}

		/// <summary>
		/// Slots are claimed in the local copy as each check passes, but a failed check returns
		/// before the write-back, so the claim is all or nothing. With mask 0b0011, x free and y
		/// held by id 7, x is set locally, the y check fails, and the stored state stays unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryLock(Vehicle vehicle, int tile, int layer, byte quadrant)
		{
			if(!_enabled)
				return true;
			
			_readWriteLock.EnterWriteLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];
			var vehicleId = vehicle.id;

			if(GetBit(quadrant, 0))
			{
				if(tileState.x != 0 && tileState.x != vehicleId)
				{
					_readWriteLock.ExitWriteLock();
					return false;
				}

				tileState.x = vehicleId;
			}

			if(GetBit(quadrant, 1))
			{
				if(tileState.y != 0 && tileState.y != vehicleId)
				{
					_readWriteLock.ExitWriteLock();
					return false;
				}

				tileState.y = vehicleId;
			}

			if(GetBit(quadrant, 2))
			{
				if(tileState.z != 0 && tileState.z != vehicleId)
				{
					_readWriteLock.ExitWriteLock();
					return false;
				}

				tileState.z = vehicleId;
			}

			if(GetBit(quadrant, 3))
			{
				if(tileState.w != 0 && tileState.w != vehicleId)
				{
					_readWriteLock.ExitWriteLock();
					return false;
				}

				tileState.w = vehicleId;
			}

			_lockState[index] = tileState;
			_readWriteLock.ExitWriteLock();
			onLockChangeEvent?.Invoke(tile, layer);

			return true;
		}

		/// <summary>
		/// Stricter than CanLock: every masked slot must already hold this vehicle's id, so a free
		/// slot also yields false.
		/// </summary>
		public bool CanEnter(Vehicle vehicle, int tile, int layer, byte quadrant)
		{
			if(!_enabled)
				return true;
			
			_readWriteLock.EnterReadLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];

			if(GetBit(quadrant, 0))
			{
				if(tileState.x != vehicle.id)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 1))
			{
				if(tileState.y != vehicle.id)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 2))
			{
				if(tileState.z != vehicle.id)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			if(GetBit(quadrant, 3))
			{
				if(tileState.w != vehicle.id)
				{
					_readWriteLock.ExitReadLock();
					return false;
				}
			}

			_readWriteLock.ExitReadLock();

			return true;
		}

		/// <summary>
		/// True if the vehicle owns any slot; returns true while disabled, whereas the mask
		/// overload returns false then.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool HasLock(Vehicle vehicle, int tile, int layer)
		{
			if(!_enabled)
				return true;
			
			_readWriteLock.EnterReadLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];
			var id = vehicle.id;

			var result = tileState.x == id || tileState.y == id || tileState.z == id || tileState.w == id;

			_readWriteLock.ExitReadLock();

			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool HasLock(int tile, int layer, byte quadrant = 0b1111)
		{
			if(!_enabled)
				return false;
			
			_readWriteLock.EnterReadLock();
			var index = GetLockStateIndex(tile, layer);
			var tileState = _lockState[index];

			// only check the quadrant specified in the argument
			// first checking shouldn't result in branches because quadrant will have a constant value in all usages

			if(GetBit(quadrant, 0) && tileState.x != 0)
			{
				_readWriteLock.ExitReadLock();
				return true;
			}

			if(GetBit(quadrant, 1) && tileState.y != 0)
			{
				_readWriteLock.ExitReadLock();
				return true;
			}

			if(GetBit(quadrant, 2) && tileState.z != 0)
			{
				_readWriteLock.ExitReadLock();
				return true;
			}

			if(GetBit(quadrant, 3) && tileState.w != 0)
			{
				_readWriteLock.ExitReadLock();
				return true;
			}

			_readWriteLock.ExitReadLock();

			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool HasLock(LockInfo lockInfo) => HasLock(lockInfo.tile, lockInfo.layer, lockInfo.quadrants);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public LockState GetLockState(int tile, int layer)
		{
			return _lockState[GetLockStateIndex(tile, layer)];
		}

		/// <summary>
		/// Holds the write lock until a paired EndExclusiveAccess on the same thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BeginExclusiveAccess()
		{
			_readWriteLock.EnterWriteLock();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EndExclusiveAccess()
		{
			_readWriteLock.ExitWriteLock();
		}

		/// <summary>
		/// Three consecutive entries per tile, one per layer: tile 5, layer 2 gives 5 * 3 + 2 = 17.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int GetLockStateIndex(int tile, int layer)
		{
			return (tile * 3) + layer;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool GetBit(byte value, byte bitIndex)
		{
			return (value & (1 << bitIndex)) != 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void AllocateLockState()
		{
			// Sized for a square map of _size by _size tiles with three layers each, so valid
			// tiles run from 0 to _size * _size - 1.
			_lockState = new LockState[_size * _size * 3];
		}

		public void OnSavegameSerialize()
		{
			var trafficUpdater = ManagerBehaviour<VehicleMovementManager>.instance;
			trafficUpdater.WaitParallelUpdate();

			_savegameLockState = new Dictionary<uint, LockState>();

			// The dictionary is created before this check, so a disabled manager saves an empty
			// set rather than null.
			if(!_enabled)
				return;

			var worldSize = World.SizeIndex;
			var worldLayers = 3;

			for(var i = 0; i < worldSize; i++)
			{
				for(byte j = 0; j < worldLayers; j++)
				{
					var state = _lockState[GetLockStateIndex(i, j)];

					if(state.x == 0 && state.y == 0 && state.z == 0 && state.w == 0)
						continue;

					// pack into 32 bit integer
					uint key = j;
					// The layer goes in the top 8 bits and the tile in the low 24, so tile 1000 on
					// layer 2 becomes 0x020003E8; tile indices must stay below 2^24 to round-trip.
					key <<= 24;
					key |= (uint) i;

					_savegameLockState[key] = state;
				}
			}
		}

		public void OnSavegameDeserialize()
		{
			// Uses the deserialized _size, so every slot not listed in the dictionary starts free.
			AllocateLockState();
			var activeVehicles = new HashSet<ushort>(ManagerBehaviour<VehicleManager>.instance.vehicles.Select(v => v.id));

			// technically, we should make sure that the savegame is valid
			// if the save is not valid, we might overwrite used lock slots
			foreach(var kvp in _savegameLockState)
			{
				var lockState = new LockState
				{
					// remove any locks from vehicles which no longer exist
					x = activeVehicles.Contains(kvp.Value.x) ? kvp.Value.x : (ushort) 0,
					y = activeVehicles.Contains(kvp.Value.y) ? kvp.Value.y : (ushort) 0,
					z = activeVehicles.Contains(kvp.Value.z) ? kvp.Value.z : (ushort) 0,
					w = activeVehicles.Contains(kvp.Value.w) ? kvp.Value.w : (ushort) 0
				};

				var key = kvp.Key;
				// Reverses the packing from OnSavegameSerialize: the low 24 bits give the tile,
				// the high bits the layer.
				var tile = (int) (key & 0x00FFFFFF);
				var layer = (int) (key >> 24);

				var stateIndex = GetLockStateIndex(tile, layer);

				_lockState[stateIndex] = lockState;
			}

			_savegameLockState = null;
		}
	}
}

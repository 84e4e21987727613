/*
 * Owns the set of active vehicles and pools inactive ones per owner and per prefab. CreateFromPool
 * reuses or creates a vehicle, gives it a fresh id and registers it. ReturnToPool unregisters it,
 * cancels its job, empties its storage and parks it deactivated. onVehicleActivated and
 * onVehicleDeactivated fire only when the active set actually changes. Once the world is ready,
 * Update drives each active vehicle that is not in a queue every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject(queue = 110)]
	public class VehicleManager : ManagerBehaviour<VehicleManager>, IWorldReadyListener
	{
		class VehiclePool : Dictionary<Vehicle, Stack<Vehicle>> { }

		[SavegameSerialized]
		private ushort vehicleIdCounter = 0;
		private HashSet<Vehicle> _vehicles = new HashSet<Vehicle>();
		/// <summary>
		/// The outer key is the owner and the inner key is the prefab; each stack holds deactivated
		/// vehicles ready for reuse.
		/// </summary>
		private Dictionary<IActor, VehiclePool> prefabPool = new Dictionary<IActor, VehiclePool>();
		private List<Vehicle> _toUpdate = new List<Vehicle>();
		private bool _worldReady;

		[SavegameEntityList]
		private List<Vehicle> _savegameVehicles; //Used for savegame loading.

		public int activeVehicles => _vehicles.Count;
		public HashSet<Vehicle> vehicles => _vehicles;
		public event Action<Vehicle> onVehicleActivated;
		public event Action<Vehicle> onVehicleDeactivated;

		public Vehicle CreateFromPool(Vehicle prefab, IActor owner)
		{
			var pool = prefabPool.GetSafe(owner).GetSafe(prefab);
			Vehicle vehicle = null;

			//No vehicle available, create a new one
			if (pool.Count == 0)
			{
				vehicle = Vehicle.Create(prefab, owner);
			}
			else
			{
				//Grab one from the pool.
				vehicle = pool.Pop();
				vehicle.gameObject.SetActive(true);
			}

			vehicle.SetId(NextVehicleIndex());

			Register(vehicle);

			return vehicle;
		}

		public void Prewarm(int amount, Vehicle prefab, IActor owner)
		{
			for (int i = 0; i < amount; i++)
			{
				// Creates vehicles straight into the pool. They were never registered, so no
				// deactivated event fires for them.
				ReturnToPool(Vehicle.Create(prefab, owner));
			}
		}

		public void ReturnToPool(Vehicle vehicle)
		{
			if (_vehicles.Remove(vehicle))
			{
				onVehicleDeactivated?.Invoke(vehicle);
			}

			vehicle.CancelJob();

			vehicle.productStorage.Clear();

			GetPool(vehicle).Push(vehicle);

			//JIT vehicles can be in queue, remove it so we dont run the rest of the queue.
			vehicle.queue?.RemoveFromQueue(vehicle);

			vehicle.gameObject.SetActive(false);
		}

		public void Register(Vehicle vehicle)
		{
			if (!_vehicles.Contains(vehicle))
			{
				_vehicles.Add(vehicle);
				onVehicleActivated?.Invoke(vehicle);
			}
		}

		public void VehicleWasDestroyed(Vehicle vehicle)
		{
			if (_vehicles.Remove(vehicle))
			{
				onVehicleDeactivated?.Invoke(vehicle);
			}
		}

		public ushort NextVehicleIndex()
		{
			vehicleIdCounter++;
			// The ushort wraps from 65535 to 0; 0 is skipped, so ids run 1..65535 and the id after
			// 65535 is 1.
			if (vehicleIdCounter == 0) //Roll over
			{
				vehicleIdCounter++;
			}

			return vehicleIdCounter;
		}

		private Stack<Vehicle> GetPool(Vehicle vehicle)
		{
			return prefabPool.GetSafe(vehicle.GetOwner()).GetSafe(vehicle.prefab);
		}

		private void Update()
		{
			if (!_worldReady) return;

			foreach (var vehicle in _vehicles)
			{
				// Snapshot into _toUpdate so UpdateVehicle can register or return vehicles without
				// changing the set being enumerated.
				_toUpdate.Add(vehicle);
			}

			int updateCount = _toUpdate.Count;
			for (int i = 0; i < updateCount; i++)
			{
				var vehicle = _toUpdate[i];
				//Only update when not queued, otherwise the queue will update us.
				if (vehicle.queue == null)
				{
					vehicle.UpdateVehicle();
				}
			}

			_toUpdate.Clear();

			TrafficManager.instance.UpdateDebugVisualization();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			//Only safe to do after the world is ready.
			TrafficManager.instance.Initialize(isLoadedFromSavegame);

			_worldReady = true;
		}

		public void OnSavegameSerialize()
		{
			// Copies the active set into the list that the savegame writes as entities; pooled
			// vehicles are left out.
			_savegameVehicles = new List<Vehicle>(_vehicles);
		}
	}
}

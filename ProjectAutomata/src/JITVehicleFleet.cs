using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Vehicles only get created when requested.
    /// Vehicles are being spawned and despawned to improve performance. See VehicleSpawner
    /// </summary>
    [SavegameEntityComponent]
    public class JITVehicleFleet : BuildingBehaviour, IWorldReadyListener {
        #region Savegame Data
        [SavegameSpecialSerialized]
        public class Vehicles : SavegameHashSet<Vehicle> {
            public override void SerializeElement(BinaryWriter writer, Vehicle element) {
                GuidMapper.instance.Write(writer, element);
            }

            public override bool DeserializeElement(BinaryReader reader, out Vehicle vehicle) {
                return GuidMapper.instance.TryRead(reader, out vehicle);
            }
        }
        #endregion

        /// <summary> Maximum amount of vehicles spawned by this fleet. Going above the limit does not destroy any vehicles, but new vehicles will not spawn while this limit is exceeded. </summary>
        public int maximumVehicleAmount = 100;
        [GameDataObjectProperty(typeof(Vehicle))]
        public Vehicle vehiclePrefab;
        public int initialAmount = 0;
        public bool infiniteAmount = false;
        [SavegameSerialized]
        private Vehicles _vehicles = new Vehicles(); // An unordered collection is fine.
        private LazyComponentRef<IActorOwned> _actorOwned; // Cache actorOwned because we access it a lot.

        /// <summary>
        /// With infiniteAmount, counts report int.MaxValue, so the fleet never runs out.
        /// </summary>
        public int vehicleAmount => infiniteAmount ? int.MaxValue : maximumVehicleAmount;
        public int inactiveVehicleCount => infiniteAmount ? int.MaxValue : maximumVehicleAmount - _vehicles.Count;
        public int activeVehicleCount => _vehicles.Count;

        public IActorOwned actorOwned => _actorOwned.Get(this);
        public IActor owner => actorOwned.GetOwner();

        public IConnectionManager connectionManager => building.connectionManager;
        public event Action<Vehicle> onVehicleReturned;

        /// <summary>
        /// Vehicle capacity influenced by the fleet owner's modifiers. AI uses this version of the function.
        /// </summary>
        public int GetVehicleCapacity(ProductDefinition product) {
            return GetVehicleCapacity(product, owner);
        }

        public int GetVehicleCapacity(ProductDefinition product, IActor actor) {
            // A tech-tree override replaces the prefab's slot count for every product.
            if (actor.techTreeLogistics.GetStorageCapacityOverride(vehiclePrefab, out int capacityOverride)) {
                return capacityOverride;
            }
            return vehiclePrefab.productStorage.GetSlots(product);
        }

        public virtual bool RegisterVehicle(Vehicle vehicle) {
            if (ContainsVehicle(vehicle)) {
                return false;
            }
            _vehicles.Add(vehicle);
            vehicle.fleet = this;
            return true;
        }

        public virtual bool ContainsVehicle(Vehicle vehicle) {
            return _vehicles.Contains(vehicle);
        }

        public virtual bool DeregisterVehicle(Vehicle vehicle) {
            if (!ContainsVehicle(vehicle)) {
                return false;
            }
            _vehicles.Remove(vehicle);
            vehicle.fleet = null;
            return true;
        }

        public virtual Vehicle PullVehicle() {
            // Returns null when the fleet is exhausted, and callers must handle that.
            if (inactiveVehicleCount <= 0) {
                return null;
            }

            Vehicle vehicle = ManagerBehaviour<VehicleManager>.instance.CreateFromPool(vehiclePrefab, owner);
            RegisterVehicle(vehicle);
            return vehicle;
        }

        public virtual void ReturnVehicle(Vehicle vehicle) {
            if (!ContainsVehicle(vehicle)) {
                // Only vehicles registered to this fleet may be returned.
                throw new InvalidOperationException("Cannot return vehicle from another fleet!");
            }

            DeregisterVehicle(vehicle);
            ManagerBehaviour<VehicleManager>.instance?.ReturnToPool(vehicle);
            onVehicleReturned?.Invoke(vehicle);
        }

        protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner) {
            foreach (Vehicle vehicle in _vehicles) {
                vehicle.fleet = null; // Prevent vehicle to call ReturnVehicle. We are handling it here.
                ManagerBehaviour<VehicleManager>.instance?.ReturnToPool(vehicle);
                onVehicleReturned?.Invoke(vehicle);
            }
            // The set is cleared after the loop, since it cannot be modified while being
            // enumerated.
            _vehicles.Clear();
        }


        private void Awake() {
            building.onDemolish += OnDemolish;
            building.onOwnerChanged += OnOwnerChanged;
        }

        private void OnDestroy() {
            building.onOwnerChanged -= OnOwnerChanged;
            building.onDemolish -= OnDemolish;
        }

        private void OnDemolish(Building building, IActor demolisher, IActor owner) {
            // Vehicles go back to the pool here but stay registered in _vehicles.
            foreach (Vehicle vehicle in _vehicles) {
                ManagerBehaviour<VehicleManager>.instance.ReturnToPool(vehicle);
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            // Invalid saved vehicles are cleaned up before prewarming the pool.
            CleanUpInvalidVehicles();

            ManagerBehaviour<VehicleManager>.instance.Prewarm(initialAmount, vehiclePrefab, owner);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void CleanUpInvalidVehicles() {
            // Clean up null-vehicles:
            // Garbage collection will not collect these vehicles because they are still referenced unintentionally in _vehicles.
            int invalidVehicleCount = _vehicles.RemoveWhere(vehicle => vehicle == null);

            // Clean up invalid save game vehicles:
            // Sometimes a vehicle exists in save game but doesn't know about its fleet or job.
            // These vehicles need to be returned to the fleet and cleaned up properly.
            List<Vehicle> invalidVehicles = ListPool<Vehicle>.Get();
            foreach (Vehicle vehicle in _vehicles) {
                if (!ValidateSavegameVehicle(vehicle)) {
                    invalidVehicles.Add(vehicle);
                }
            }
            // Invalid vehicles are collected first and returned afterwards, because ReturnVehicle
            // removes them from _vehicles.
            foreach (Vehicle vehicle in invalidVehicles) {
                ReturnVehicle(vehicle);
            }
            invalidVehicleCount += invalidVehicles.Count;
            ListPool<Vehicle>.Return(invalidVehicles);

            // Release the possibly hung storage after having handled the possibly hung vehicles.
            if (invalidVehicleCount > 0) {
                // Pull reservations are released only if some vehicle was dropped, since those
                // vehicles may have held them.
                storage.ReleaseReservations(StorageReservationType.PULL);
                Debug.LogError($"Found {invalidVehicleCount} invalid vehicles in '{buildingName}' owned by '{owner}'.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private bool ValidateSavegameVehicle(Vehicle vehicle) {
            // A saved vehicle is valid only with a fleet, an active job, and an existing
            // destination.
            return vehicle.fleet != null && vehicle.activeJob != null && vehicle.activeJob.DestinationExists();
        }
    }
}

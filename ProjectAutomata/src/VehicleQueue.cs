/*
 * Holds vehicles at a building while traffic simulation is enabled, hiding them in two saved
 * linked lists: one for vehicles heading back home and one for vehicles being dispatched. Vehicles
 * are released onto the building's exit one at a time. Each throttled update refreshes the queue
 * icon, then waits while the previously released vehicle is still initializing. It also waits
 * while the exit tile's quadrants are locked in the traffic locking manager, and only then
 * dequeues. Dispatch entries go out before homebound ones. The vehicle's queue field and active
 * state are kept in step with list membership.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class VehicleQueue : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, ICustomUpdateble {
        #region Savegame Data
        [SavegameSpecialSerialized]
        private class VehicleQueueList : ISavegameSerializable {
            public LinkedList<Vehicle> list = new LinkedList<Vehicle>();

            public void Serialize(BinaryWriter writer) {
                // The count is written as 16 bits, and Deserialize reads back exactly that many
                // GUID entries.
                writer.Write((ushort)list.Count);
                foreach (Vehicle vehicle in list) {
                    GuidMapper.instance.Write(writer, vehicle);
                }
            }

            public void Deserialize(BinaryReader reader) {
                // Clearing first keeps a repeated load from appending to existing entries.
                list.Clear();
                ushort size = reader.ReadUInt16();
                for (int i = 0; i < size; ++i) {
                    list.AddLast(GuidMapper.instance.Read<Vehicle>(reader));
                }
            }
        }
        #endregion

        /// <summary> The name of the network that vehicles have to exit through. </summary>
        public string networkName = "Road";
        /// <summary> The vehicle capacity of the queue. </summary>
        public int capacity = 8;
        [SavegameSerialized]
        // LinkedList to push or pop elements from any side.
        VehicleQueueList _vehiclesGoingBackHome = new VehicleQueueList();
        [SavegameSerialized]
        VehicleQueueList _dispatchQueue = new VehicleQueueList();
        /// <summary> Update interval for when to dequeue/ </summary>
        public RandomAwait updateInterval;

        /// <summary>
        /// Saved so that the wait for the last released vehicle to finish initializing carries over
        /// a save and load.
        /// </summary>
        [SavegameSerialized]
        Vehicle _lastDequeuedVehicle = null;
        [GameDataObjectProperty(typeof(VehicleQueueIcon))]
        public VehicleQueueIcon vehicleQueueIconPrefab;
        VehicleQueueIcon _vehicleQueueIcon;
        LazyComponentRef<VehicleDispatcher> _vehicleDispatcher;

        /// <summary>
        /// Quadrant mask checked on the exit tile before releasing a vehicle; it is set once in
        /// Awake from the exit direction and lane side.
        /// </summary>
        byte _exitQuadrants;
        /// <summary>
        /// Four entries per lane side, right-handed first; Awake adds 4 to the direction index for
        /// left-handed traffic.
        /// </summary>
        static byte[] _directionToQuadrants = new byte[8] {
            5,  3,  10, 12, // Right-handed
            10, 12, 5,  3   // Left-handed
        };

        NetworkManager _networkManager;
        /// <summary>
        /// Tiles and quadrants of the building's leaving path, filled by InitializeLockInfo; its
        /// first entry decides which tile is checked for a lock.
        /// </summary>
        List<LockInfo> _leavingPathLockInfo = new List<LockInfo>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Queue(Vehicle vehicle, VehicleQueueType type) {
            // With traffic disabled in the difficulty settings, no vehicle is held.
            if (!GameParametersManager.instance.difficulty.traffic) {
                return;
            }
            if (IsValidVehicle(vehicle)) {
                AddToQueue(GetQueue(type), vehicle);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Vehicle vehicle, VehicleQueueType type) {
            return GetQueue(type).list.Contains(vehicle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Vehicle vehicle) {
            return Contains(vehicle, VehicleQueueType.GOING_BACK_HOME) ||
                Contains(vehicle, VehicleQueueType.DISPATCH);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddToQueue(VehicleQueueList queue, Vehicle vehicle) {
            OnVehicleEnqueued(vehicle, false);
            queue.list.AddLast(vehicle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveFromQueue(Vehicle vehicle) {
            // The || stops at the first list that held the vehicle. The queue field and
            // last-released reference are cleared only when one of the lists held it.
            if (_vehiclesGoingBackHome.list.Remove(vehicle) ||
                _dispatchQueue.list.Remove(vehicle)) {
                vehicle.queue = null;
                if (_lastDequeuedVehicle == vehicle) {
                    _lastDequeuedVehicle = null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsQueueFull() {
            // Counts both lists together: 5 homebound plus 3 dispatched meets the default capacity
            // of 8.
            return _vehiclesGoingBackHome.list.Count + _dispatchQueue.list.Count >= capacity;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnBuilt(Building building) {
            _networkManager = World.Networks.GetNetwork(networkName);

            // Leaving-path locks are computed here when the building is first built; on a savegame
            // load, OnWorldBecameReady does it instead.
            InitializeLockInfo();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            _networkManager = World.Networks.GetNetwork(networkName);

            // The component's enabled flag follows the traffic setting, and lock info is then
            // rebuilt only for loaded games.
            enabled = GameParametersManager.instance.difficulty.traffic;
            if (!enabled) {
                return;
            }

            if (isLoadedFromSavegame) {
                InitializeLockInfo();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InitializeLockInfo() {
            ReadOnlyList<Vector3> additionalLeavingPath = building.connectionManager.GetAdditionalPath(networkName, AdditionalPathType.LEAVING);
            TrafficManager.instance.CalculatePathQuadrants(additionalLeavingPath, _leavingPathLockInfo);
        }

        public void AfterSavegameLoad() {
            // Restores each saved vehicle's queue reference and hides it, since the saved lists
            // hold only the vehicle references.
            EnqueueCallbackAllVehicles(_vehiclesGoingBackHome.list);
            EnqueueCallbackAllVehicles(_dispatchQueue.list);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnqueueCallbackAllVehicles(LinkedList<Vehicle> queue) {
            foreach (Vehicle vehicle in queue) {
                OnVehicleEnqueued(vehicle, true);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private VehicleQueueList GetQueue(VehicleQueueType queueType) {
            // Any type other than GOING_BACK_HOME maps to the dispatch list.
            return queueType == VehicleQueueType.GOING_BACK_HOME ? _vehiclesGoingBackHome : _dispatchQueue;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValidVehicle(Vehicle vehicle) {
            // A vehicle is accepted only if it exists, is not already in some queue, and travels
            // on the same network as this queue's exit.
            return vehicle && !vehicle.queue && (_networkManager == vehicle.networkManager);
        }

        void Awake() {
            building.onDemolish += OnDemolish;

            Direction exitDirection = Direction.Invalid;
            // One-way buildings skip the search, leaving the exit direction invalid.
            if (!building.connectionManager.oneWayConnections) {
                foreach (Connection connection in building.connectionManager.connections) {
                    // The first output connection on this network, compared case-insensitively,
                    // gives the exit direction.
                    if (string.Equals(networkName, connection.network, StringComparison.OrdinalIgnoreCase) &&
                        (connection.connectionType & ConnectionFlags.OUTPUT) != 0) {
                        exitDirection = connection.GetConnectionDirection(Direction.Invalid);
                        break;
                    }
                }
            }

            if (exitDirection == Direction.Invalid) {
                // Without an exit direction, this fixed mask is used for the lock check.
                _exitQuadrants = 15;
            }
            else {
                bool rightHanded = GameParametersManager.instance.world.lane == DriveLaneSide.RIGHT_HANDED;
                // For example, left-handed traffic with a direction value of 2 reads entry 6.
                int index = (int)exitDirection + (rightHanded ? 0 : 4);
                _exitQuadrants = _directionToQuadrants[index];
            }
        }

        void Start() {
            // The queue icon is shown only for the active player's own buildings; OnOwnerChanged
            // creates or destroys it when ownership moves.
            if (vehicleQueueIconPrefab && building.buildingOwner == Player.activeActor) {
                InitializeVehicleQueueIcon();
            }
        }

        void OnEnable() {
            CustomUpdateManager.instance.Register(this);
        }

        protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner) {
            if (!vehicleQueueIconPrefab) {
                return;
            }

            if (newOwner == Player.activeActor) {
                InitializeVehicleQueueIcon();
            }
            else if (oldOwner == Player.activeActor) {
                ObjectIconManager.instance.DestroyIcon(_vehicleQueueIcon, vehicleQueueIconPrefab);
            }
        }

        private void InitializeVehicleQueueIcon() {
            _vehicleQueueIcon = ObjectIconManager.instance.CreateAndRegisterIcon<VehicleQueueIcon>(vehicleQueueIconPrefab,
                building.gameObject, "Buildings");

            UpdateVehicleQueueIcon();
        }

        public void CustomUpdate() {
            // Everything below runs only on ticks where the random interval elapses, so at most
            // one vehicle leaves per elapsed interval.
            if (!updateInterval.Tick(Time.deltaTime)) {
                return;
            }

            UpdateVehicleQueueIcon();

            // While the last released vehicle is still initializing and not yet moving, nothing
            // else is released.
            if (LastDequeuedVehicleStillInitializing()) {
                return;
            }
            // Once that vehicle has started moving or is gone, the reference is dropped so it no
            // longer blocks.
            _lastDequeuedVehicle = null;

            // A locked exit tile holds the queue until the next interval.
            if (WaitingLeavingPathLock()) {
                return;
            }

            TryDequeue();
        }

        void OnDestroy() {
            building.onDemolish -= OnDemolish;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateVehicleQueueIcon() {
            if (!_vehicleQueueIcon) {
                return;
            }

            VehicleDispatcher vehicleDispatcher = _vehicleDispatcher.Get(this);
            // The icon count adds the dispatcher's pending jobs to both queued lists, e.g. 2 + 1 +
            // 3 pending shows 6.
            int vehicleCount = _vehiclesGoingBackHome.list.Count + _dispatchQueue.list.Count + vehicleDispatcher.pendingJobCount;
            _vehicleQueueIcon.SetVehicleCount(vehicleCount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool LastDequeuedVehicleStillInitializing() {
            return _lastDequeuedVehicle && _lastDequeuedVehicle.mover.isInitializing && !_lastDequeuedVehicle.mover.isMoving;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool WaitingLeavingPathLock() {
            int tile;
            if (_leavingPathLockInfo.Count > 0) {
                // The building's own leaving path, when it has one, defines the exit tile.
                tile = _leavingPathLockInfo[0].tile;
            }
            else {
                VehicleQueueType queueType;
                Vehicle nextVehicle = GetNextVehicleToDequeue(out queueType);
                // With no queued vehicle, or a job that is not a land transport job, there is
                // nothing to wait for.
                if (nextVehicle == null) {
                    return false;
                }
                LandTransportJob landTransportJob = nextVehicle.activeJob as LandTransportJob;
                if (landTransportJob == null) {
                    return false;
                }
                
                // Homebound vehicles leave along the destination-to-origin path and dispatched
                // ones along origin-to-destination, so the first tile in the matching direction is
                // checked.
                ReadOnlyList<int> pathTiles = (queueType == VehicleQueueType.GOING_BACK_HOME) ? landTransportJob.destinationToOriginPath :
                    landTransportJob.originToDestinationPath;
                tile = pathTiles[0];
            }

            LockInfo lockInfo = new LockInfo()
            {
                tile = tile,
                layer = 0,
                quadrants = _exitQuadrants
            };
            // The lock check uses layer 0 and this building's exit quadrants on the chosen tile.
            return TrafficManager.instance.lockingManager.HasLock(lockInfo);
        }

        // Deque vehicle through leaving path.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryDequeue() {
            VehicleQueueType queueType;
            Vehicle vehicle = GetNextVehicleToDequeue(out queueType);
            if (vehicle != null) {
                // The vehicle returned is the first live entry, so removing the list head removes
                // exactly it.
                GetQueue(queueType).list.RemoveFirst();
                OnVehicleDequeued(vehicle);
                // Check if the vehicle is returning to the current owner, since ownership could have changed from the dispatcher to another player.
                if (queueType == VehicleQueueType.DISPATCH && vehicle.IsGoingHome()) {
                    // Such a vehicle is handed back to its fleet's pool instead of driving out,
                    // and the tick counts as no dequeue.
                    vehicle.fleet.ReturnVehicle(vehicle);
                    _lastDequeuedVehicle = null; // This is not supposed to be the last dequeued vehicle since we are returning it from queue.
                    return false;
                }
            }
            // True only when a vehicle actually left through the exit.
            return vehicle != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Vehicle GetNextVehicleToDequeue(out VehicleQueueType queueType) {
            Vehicle vehicle = null;

            // Dispatch entries take priority; the homebound list is consulted only when dispatch
            // holds no live vehicle.
            queueType = VehicleQueueType.DISPATCH;
            vehicle = GetNextVehicleToDequeue(_dispatchQueue);

            if (vehicle == null) {
                queueType = VehicleQueueType.GOING_BACK_HOME;
                vehicle = GetNextVehicleToDequeue(_vehiclesGoingBackHome);
            }
            return vehicle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Vehicle GetNextVehicleToDequeue(VehicleQueueList queue) {
            while (queue.list.Count > 0) {
                Vehicle vehicle = queue.list.First.Value;
                // Destroyed vehicles at the head are discarded here, so both callers see only live
                // vehicles.
                if (!vehicle) {
                    queue.list.RemoveFirst();
                    continue;
                }
                return vehicle;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void OnVehicleEnqueued(Vehicle vehicle, bool isLoadedFromSavegame) {
            vehicle.queue = this;
            // Queued vehicles stay inactive until OnVehicleDequeued reactivates them.
            vehicle.gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void OnVehicleDequeued(Vehicle vehicle) {
            vehicle.queue = null;
            vehicle.gameObject.SetActive(true);
            // Recorded so CustomUpdate waits for this vehicle to finish initializing.
            _lastDequeuedVehicle = vehicle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void OnDemolish(Building building, IActor demolisher, IActor owner) {
            // Homebound vehicles are handed back to their fleets when the building is demolished.
            ClearQueue(_vehiclesGoingBackHome);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ClearQueue(VehicleQueueList queue) {
            while (queue.list.Count > 0) {
                // Vehicles are taken from the back, and each live one is returned through its
                // fleet.
                Vehicle vehicle = queue.list.Last.Value;
                queue.list.RemoveLast();

                if (vehicle != null) {
                    vehicle.fleet.ReturnVehicle(vehicle);
                }
            }
        }
    }
}

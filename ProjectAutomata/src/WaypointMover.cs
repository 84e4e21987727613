/*
 * Moves a vehicle along a WaypointPath built from a tile path, computing the pose off the main
 * thread and copying it to the transform only in SyncUpdate. Move resets state, stores the tile
 * path and starting pose, and queues _Initialize on the thread pool, where a subclass fills a
 * pooled path through InitializeMovement. ParallelFixedUpdate then accelerates, advances along
 * segments, interpolates the pose and reports tile changes to OnMovedToNewTile, which updates the
 * speed coefficient and tunnel state. _updateLock guards movement state, and initializationLock
 * with _initializeQueued orders initialization against Move, destruction and saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata {
    /// <summary>
    /// EXTREMLY IMPORTANT!!
    /// DON'T ACCESS ANY UNITY COMPONENTS INSIDE OF THESE METHODS!
    /// It will cause big and ugly exceptions and waypoint mover will
    /// have everything set to null!
    ///
    /// For vehicle just add some sort of IVehicleXYZcomponent, which
    /// will be handled by vehicle during main thread update call.
    /// </summary>
    [SavegameEntityComponent]
    public abstract class WaypointMover : MonoBehaviour, IMover {
        /// <summary>
        /// Speed multiplier for the current tile, refreshed from the network by OnMovedToNewTile;
        /// it scales both the speed cap and the acceleration.
        /// </summary>
        [NonSerialized, SavegameSerialized]
        protected float movementSpeedCoeff = 1f;
        [SavegameSerialized]
        protected bool _isInitializing;
        [SavegameSerialized]
        protected bool _isMoving;
        [SavegameSerialized]
        protected bool _isBroken;
        /// <summary>
        /// Tile index of the tunnel entrance most recently recorded, or -1 when no tunnel is
        /// active.
        /// </summary>
        [SavegameSerialized]
        protected int _tunnelEntered = -1;

        /// <summary>
        /// Both stay null unless the network is a ConnectivityNetwork, and in that case the tunnel
        /// handling in OnMovedToNewTile does nothing.
        /// </summary>
        protected TunnelBridgeModule tunnelBridgeModule;
        protected OneWayTraversabilityModule oneWayModule;

        [SavegameSerialized]
        protected float _currentMovementSpeed;
        /// <summary>
        /// Taken by Move, Stop, ResetState and ParallelFixedUpdate, so a movement step never sees a
        /// half-reset path.
        /// </summary>
        protected readonly object _updateLock = new object();

        /// <summary>
        /// Taken from pathPool in _Initialize and returned to it in ResetState.
        /// </summary>
        [SavegameSerialized]
        protected WaypointPath waypointPath;
        [SavegameSerialized]
        protected List<int> tilePath;

        [SavegameSerialized]
        private int _tilesMovedCount;

        protected ReadOnlyList<Vector3> parkingPath;
        protected ReadOnlyList<Vector3> leavingPath;

        /// <summary>
        /// Index of the current segment, passed to ReadSegmentInfo and raised by one for each
        /// segment crossed.
        /// </summary>
        [SavegameSerialized]
        protected int aax;
        /// <summary>
        /// Tile index under the mover, updated by SetCurrentTile.
        /// </summary>
        [NonSerialized, SavegameSerialized]
        protected int currentIndex;
        /// <summary>
        /// Fraction of the current segment already covered, from 0 at its start to 1 at its end.
        /// </summary>
        [SavegameSerialized]
        protected float waypointProgress;

        /// <summary>
        /// Computed pose, written to the transform only by SyncUpdate.
        /// </summary>
        [SavegameSerialized]
        protected Vector3 position;
        [SavegameSerialized]
        protected Quaternion rotation;

        [NonSerialized, SavegameSerialized]
        protected Vector3 waypoint;
        [NonSerialized, SavegameSerialized]
        protected Vector3 nextWaypoint;
        [NonSerialized, SavegameSerialized]
        protected Quaternion waypointOrientation;
        [NonSerialized, SavegameSerialized]
        protected Quaternion nextWaypointOrientation;

        /// <summary>
        /// Length of the current segment as read from the path; it converts distance into segment
        /// fraction.
        /// </summary>
        [NonSerialized, SavegameSerialized]
        protected float segmentDistance;
        protected Transform _transform;
        protected VehicleMovementManager _movementManager;
        [NonSerialized]
        protected Vehicle vehicle;
        [NonSerialized]
        protected NetworkManager networkManager;

        /// <summary>
        /// Shared by every mover; it creates empty paths on demand and is given Clear as its reset
        /// action.
        /// </summary>
        private static ObjectPool<WaypointPath> pathPool = new ObjectPool<WaypointPath>(() => new WaypointPath(), (path) => path.Clear());
        /// <summary>
        /// Cached in Awake, so queuing does not create a new delegate on every Move.
        /// </summary>
        private WaitCallback _initializeDelegate;

        public bool isInitializingOrMoving => _isInitializing || _isMoving;
        public bool isInitializing => _isInitializing;
        public bool isMoving => _isMoving;
        public bool isBroken => _isBroken;
        public int tilesInPath => tilePath.Count;

        public virtual int distance {
            get { return tilesInPath; }
        }

        /// <summary>
        /// Tiles moved over total tiles, plus the segment fraction spread over the same total.
        /// Example: 10 tiles, 3 moved and a segment half done give 0.3 + 0.05 = 0.35.
        /// </summary>
        public virtual float progress {
            get {
              if (tilePath == null || tilePath.Count == 0) {
                return 0;
              }
              return ((float)_tilesMovedCount / (float)tilePath.Count)
                + (waypointProgress / tilePath.Count);
            }
        }
        public float currentMovementSpeed => _currentMovementSpeed;
        public int currentTileIndex => currentIndex;
        /// <summary>
        /// True only after a tunnel entrance was recorded and the mover has left that entrance
        /// tile.
        /// </summary>
        public bool isInTunnel {
            get {
                return _tunnelEntered != -1 && currentIndex != _tunnelEntered;
            }
        }

        public event Action onVehicleMoveStarted;
        private object initializationLock = new object();
        /// <summary>
        /// Set once _Initialize is queued and cleared in its finally block; Move waits on it before
        /// touching state again.
        /// </summary>
        private bool _initializeQueued;

        public int tilesMovedCount {
          get { return _tilesMovedCount; }
        }

        /// <summary>
        /// Requires a Vehicle on the same object and reads its networkManager here, so networkName
        /// must be set before this runs.
        /// </summary>
        public virtual void Awake() {
            _movementManager = ManagerBehaviour<VehicleMovementManager>.instance;
            _transform = transform;

            vehicle = GetComponent<Vehicle>();
            networkManager = vehicle.networkManager;
            if (networkManager is ConnectivityNetwork) {
              var connectivityNetwork = networkManager as ConnectivityNetwork;
              tunnelBridgeModule = connectivityNetwork.realityLayer.GetModule<TunnelBridgeModule>();
              oneWayModule = connectivityNetwork.realityLayer.GetModule<OneWayTraversabilityModule>();
            }

            _initializeDelegate = _Initialize;
        }

        protected abstract void InitializeMovement(WaypointPath waypointPath, List<int> path,
          ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath);

        /// <summary>
        /// Speed approaches the cap exponentially: each step adds acceleration × coefficient ×
        /// deltaTime times the gap to the cap, then clamps between 0 and the cap. Example:
        /// acceleration 0.25, coefficient 1, deltaTime 0.02 and cap 1.5 from rest give 0.005 × 1.5
        /// = 0.0075. A lower cap pulls the speed down at once through the clamp.
        /// </summary>
        protected virtual void OnBeforeMovementUpdate() {
            float maxSpeed = GetMaxSpeed();

            {
                float accelerationDelta = vehicle.acceleration * movementSpeedCoeff * _movementManager.deltaTime;
                _currentMovementSpeed = _currentMovementSpeed + accelerationDelta * (maxSpeed - _currentMovementSpeed);
                _currentMovementSpeed = _currentMovementSpeed > maxSpeed ? maxSpeed : _currentMovementSpeed;
                _currentMovementSpeed = _currentMovementSpeed < 0f ? 0f : _currentMovementSpeed;
            }
        }

        protected virtual float GetMaxSpeed()
        {
            return vehicle.GetMaxSpeed() * movementSpeedCoeff;
        }

        /// <summary>
        /// SetCurrentTile always passes 0 for both layers.
        /// </summary>
        protected virtual void OnMovedToNewTile(
          int lastTile, byte lastLayer, int newTile, byte newLayer
        ) {
        _tilesMovedCount++;

            movementSpeedCoeff = networkManager.GetMovementCoefficient(
                newTile, newLayer, vehicle.GetOwner()
            );

            // Entering an entrance tile with no tunnel active records it; reaching a different
            // entrance tile while one is active clears it, so isInTunnel turns false again.
            if (tunnelBridgeModule != null && tunnelBridgeModule.HasTunnelEntrance(newTile)) {
                bool tunnelActive = _tunnelEntered != -1;
                if (tunnelActive && _tunnelEntered != newTile) {
                    // Don't worry, this can only happen when save game is loaded
                    // during tunnel operation...
                    _tunnelEntered = -1;
                } else if (!tunnelActive) {
                    _tunnelEntered = newTile;
                }
            }
        }

        protected virtual void OnAfterMovementUpdate() {}

        /// <summary>
        /// Only speed, progress, counters and flags are cleared and the path is pooled again;
        /// tilePath, currentIndex and the tunnel record stay as they were.
        /// </summary>
        protected virtual void ResetState() {
            lock (_updateLock) {
                _isBroken = false;
                _isInitializing = false;
                _isMoving = false;
                waypointProgress = 0;
                aax = 0;
                _currentMovementSpeed = 0;
                _tilesMovedCount = 0;

                if (waypointPath != null) {
                    pathPool.Return(waypointPath);
                    waypointPath = null;
                }
            }
        }

        /// <summary>
        /// Monitor.Wait releases initializationLock but keeps _updateLock, so no update or Stop can
        /// run until the earlier initializer ends.
        /// </summary>
        public virtual void Move(List<int> path, ReadOnlyList<Vector3> parkingPath = default, ReadOnlyList<Vector3> leavingPath = default) {
            if (path == null) {
                throw new ArgumentException("Path cannot be null!");
            }

            lock (_updateLock) {
                // A previously queued initializer must finish before the state is reset again.
                lock (initializationLock) {
                    while (_initializeQueued) {
                        Monitor.Wait(initializationLock);
                    }
                }

                // A moving vehicle goes through Stop so OnMovementStop runs; otherwise only the
                // state is reset.
                if (_isMoving) {
                    Stop();
                } else {
                    ResetState();
                }

                _isInitializing = true;
                tilePath = path;
                this.parkingPath = parkingPath;
                this.leavingPath = leavingPath;
                position = transform.position;
                rotation = transform.rotation;

                if (onVehicleMoveStarted != null)
                {
                    onVehicleMoveStarted();
                }

                currentIndex = Tile.GetIndex(position);

                // The flag is set after queuing but still inside initializationLock, so the worker
                // cannot reach its finally block and clear it before it is set.
                lock(initializationLock) {
                    Utils.ThreadPoolQueue(_initializeDelegate);
                    _initializeQueued = true;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A path with fewer than two waypoints has no first segment,
        /// so the mover ends idle with both flags false. Any exception marks the mover broken,
        /// which makes Vehicle.UpdateVehicle drop its job; the finally block always clears the
        /// queued flag and wakes waiting threads.
        /// </summary>
        void _Initialize(object state) {
            lock (initializationLock) {
              try {
                  _isBroken = false;
                  waypointPath = pathPool.Get();
                  InitializeMovement(waypointPath, tilePath, leavingPath, parkingPath);
                  waypointPath.Precompute();
                  OnPrecomputeWaypointPath(waypointPath);
                  _isInitializing = false;

                  if (waypointPath.count > 0) {
                      if (waypointPath.ReadSegmentInfo(0, out waypoint, out nextWaypoint,
                          out waypointOrientation, out nextWaypointOrientation, out segmentDistance
                      )) {
                          waypointPath.GetWaypoint(0, out position, out rotation);
                          aax = 0;
                          _tilesMovedCount = 0;
                          _isMoving = true;
                      }
                  }
              } catch (Exception exc) {
                  _isBroken = true;
                  Debug.LogError(
                      "FATAL ERROR: Vehicle path init failed! Setting waypoint mover as broken"
                  );
                  Debug.LogException(exc);
              } finally {
                  _initializeQueued = false;
                  Monitor.PulseAll(initializationLock);
              }
            }
        }

        protected virtual void OnPrecomputeWaypointPath(WaypointPath waypointPath) { }

        /// <summary>
        /// Entering and then leaving the lock blocks until a running _Initialize has finished.
        /// </summary>
        public virtual void OnDestroy() {
          // Wait for the thread to close.
          Monitor.Enter(initializationLock);
          Monitor.Exit(initializationLock);
        }

        public void Stop() {
            lock (_updateLock) {
                OnMovementStop();
                ResetState();
            }
        }

        public virtual void ParallelFixedUpdate() {
            if (!_isMoving || waypointPath == null) {
                return;
            }

            lock (_updateLock) {
                OnBeforeMovementUpdate();

                // Example: speed 1.5 and deltaTime 0.02 cover 0.03 units, which on a segment 0.1
                // long adds 0.3 to the progress.
                float remainingDistance = _currentMovementSpeed * _movementManager.deltaTime;
                waypointProgress += (remainingDistance / segmentDistance);

                // this loop will run as long as there will be only very small move updates
                while (waypointProgress > 1f) {
                    // calculate progres into next node
                    remainingDistance = (waypointProgress - 1f) * segmentDistance;
                    // Overflow carries into the next segment: progress 1.2 on a 0.1 segment leaves
                    // 0.02 units, which on a 0.05 segment becomes progress 0.4. Several short
                    // segments can be crossed in one step.
                    aax++;

                    if (
                        !waypointPath.ReadSegmentInfo(
                            aax, out waypoint, out nextWaypoint,
                            out waypointOrientation, out nextWaypointOrientation, out segmentDistance
                        )
                    ) {
                        // if there is not enough waypoints left due to lag
                        // hard reset current state & move path reset
                        waypointPath.ReadSegmentInfo(
                            aax, out waypoint, out nextWaypoint,
                            out waypointOrientation, out nextWaypointOrientation, out segmentDistance
                        );

                        // Running out of segments ends the move; Stop resets state and returns the
                        // path, so the pose from the previous step is the last one applied.
                        OnAfterMovementUpdate();
                        Stop();
                        return;
                    }

                    waypointProgress = remainingDistance / segmentDistance;
                }

                SyncWaypoints();
                OnAfterMovementUpdate();
            }
        }

        /// <summary>
        /// Position is interpolated per axis and rotation with Quaternion.Lerp, both by the segment
        /// fraction, and then the tile index is refreshed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SyncWaypoints() {
            //this seems to be pretty much faster
            rotation = Quaternion.Lerp(
                waypointOrientation,
                nextWaypointOrientation,
                waypointProgress
            );

            //interpolate next position
            position.x = waypoint.x + waypointProgress * (nextWaypoint.x - waypoint.x);
            position.y = waypoint.y + waypointProgress * (nextWaypoint.y - waypoint.y);
            position.z = waypoint.z + waypointProgress * (nextWaypoint.z - waypoint.z);

            SetCurrentTile(Tile.GetIndex(position));
        }

        /// <summary>
        /// OnMovedToNewTile fires only on a change, before currentIndex is updated, so the hook
        /// still receives the old tile.
        /// </summary>
        protected void SetCurrentTile(int newTile) {
            if (newTile != currentIndex) {
                OnMovedToNewTile(currentIndex, 0, newTile, 0);
                currentIndex = newTile;
            }
        }

        protected virtual void OnMovementStop() {}

        public virtual void OnSavegameSerialize() {
            // This ensures that the thread that that the waypoint mover was initialized
            // in is completed otherwise we run concurrently...
            Monitor.Enter(initializationLock);
            Monitor.Exit(initializationLock);

            // ISSUE: There can be still some async threads that just finished
            // ParallelFixedUpdate() but aren't synced because ParallelFixedUpdate()
            // can be called at certain times within Unity Update() e.g. VehicleMovementManager.
            // Without this line it's possible that the positions are not fully updated
            // when savegame begins...
            ManagerBehaviour<VehicleMovementManager>.instance.WaitParallelUpdate();
        }

        public virtual void AfterSavegameLoad() {
            SyncUpdate();
        }

        /// <summary>
        /// Copies the computed pose to the transform on the main thread, and only while moving.
        /// </summary>
        public virtual void SyncUpdate() {
            if (!_isMoving) {
                return;
            }

            _transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// Draws the waypoint path, then a small cube above each tile of the tile path.
        /// </summary>
        public virtual void OnDrawGizmosSelected() {
            if (waypointPath == null) {
                return;
            }

            waypointPath.DebugDrawGizmos();
            if (tilePath == null) {
                return;
            }

            Gizmos.color = Color.black;
            foreach (int tile in tilePath) {
                Gizmos.DrawCube(World.Pos(tile) + Vector3.up, Vector3.one * 0.25f);
            }
        }
    }
}

/*
 * Each physics step, this component caps a vehicle's maximum speed according to traffic on the
 * tile ahead. It also coordinates intersection crossings through tile locks held in the layer's
 * TrafficLayerModule. FixedUpdate reads the tile ahead and the occupied tiles from the mover, runs
 * a three-state machine and heats the occupied tiles. It then sets the maximum speed to maxSpeed
 * times the chosen modifier. Locks are recorded in lockedTiles, which is saved, so they can be
 * released later. OnDestroy, which also runs at the start of every new move, releases them all and
 * leaves ghost mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [RequireComponent(typeof(ITrafficAgentMover), typeof(Vehicle))]
    [SavegameEntityComponent]
    public class TrafficAgent : MonoBehaviour
    {
        [System.Serializable]
        public enum State : byte
        {
            /// <summary>
            /// Driving is the normal state; the other two cover waiting for an intersection lock
            /// and holding one.
            /// </summary>
            Driving,
            WaitingForIntersectionLock,
            DrivingAcrossIntersection
        }

        /// <summary>
        /// The tiles this agent locked successfully. ReleaseLocks unlocks only these, so it never
        /// frees another vehicle's lock.
        /// </summary>
        [SavegameSerialized] [SerializeField]
        private List<int> lockedTiles = new List<int>();
        private LazyComponentRef<ITrafficAgentMover> _agentMover;
        private LazyComponentRef<Vehicle> _vehicle;
        [Header("Config")] public float clippingSlowdownFactor;
        public float heatSpeedClampMin = 0.25f;
        public float heatSpeedClampMax = 1.0f;
        /// <summary>
        /// The smallest dot product between this vehicle's forward and another vehicle's lock
        /// direction that makes it stop; 0.9 is about 26 degrees.
        /// </summary>
        public float directionDotThreshold = 0.9f;
        public float intersectionLockTimeout;
        [Header("Rendering")] public Material defaultMaterial;
        public Material transparentMaterial;

        public ITrafficAgentMover agentMover => _agentMover.Get(this);

        public Vehicle vehicle => _vehicle.Get(this);

        [Header("Debug")] [SavegameSerialized] [SerializeField]
        private List<int> occupiedTiles;

        protected TrafficLayerModule trafficModule;

        [SavegameSerialized] [SerializeField]
        private State state = State.Driving;

        /// <summary>
        /// Seconds spent waiting for an intersection lock; -1 means not waiting.
        /// </summary>
        [SavegameSerialized] [SerializeField] private float waitingForIntersectionLock = -1.0f;

        /// <summary>
        /// The intersection tile being crossed, -1 when there is none; once it is no longer the
        /// tile ahead, the crossing ends.
        /// </summary>
        [SavegameSerialized] [SerializeField] private int currentlyPassingIntersection;

        [SerializeField] private float debugSpeedModifier;
        [SerializeField] private float debugNextTile;

        /// <summary>
        /// When set, a vehicle whose tile ahead has no connectivity and no tunnel turns transparent
        /// and crawls at the minimum speed.
        /// </summary>
        public bool activateGhostModeWhenNoConnectivityTile;

        /// <summary>
        /// The last tile ahead checked for connectivity, so the check runs once per new tile rather
        /// than every step.
        /// </summary>
        private int _tileCheckedForExistence;
        private bool _ghostModeIsActive;
        private VehicleVisualizationManager _visualizationManager;
        private TrainVehicle _trainVehicle;
        private TunnelBridgeModule _tunnelBridgeModule;

        public void Awake()
        {
            _visualizationManager = GetComponent<VehicleVisualizationManager>();
            _trainVehicle = GetComponent<TrainVehicle>();
            agentMover.onVehicleMoveStarted += OnVehicleMoveStarted;
        }

        private void OnVehicleMoveStarted()
        {
            // could be moved in a transport superclass if required
            state = State.Driving;
            // Reuses the teardown to leave ghost mode and drop every held lock.
            OnDestroy();
        }

        public void OnDestroy()
        {
            SetGhostModeActive(false);

            // release locks
            currentlyPassingIntersection = -1;
            ReleaseLocks();

            waitingForIntersectionLock = -1.0f;
        }

        public void Start()
        {
            // have to grab them here since awake has some execution issues
            trafficModule = agentMover.network.realityLayer.GetComponent<TrafficLayerModule>();
            _tunnelBridgeModule = agentMover.network.realityLayer.GetComponent<TunnelBridgeModule>();

            // Everything else needs the traffic module, so an agent on a network without one
            // removes itself.
            if (trafficModule == null)
            {
                Debug.LogError(
                    "Traffic agent on a vehicle operating in a network that doesnt have a traffic module! Destroying agent...");
                // remove self
                Destroy(this);
            }
        }

        /// <summary>
        /// Without exclude, every held lock is released. With it, a tile is released only if it is
        /// not excluded and the module still reports it locked, because || binds looser than
        /// &amp;&amp;. Released tiles are removed in a second pass, so lockedTiles is not changed
        /// while it is iterated.
        /// </summary>
        private void ReleaseLocks(List<int> exclude = null)
        {
            var tilesToRemove = ListPool<int>.Get();

            var allTilesAreEvilIDK = exclude == null;
            
            for (var i = 0; i < lockedTiles.Count; i++)
            {
                if (allTilesAreEvilIDK || !exclude.Contains(lockedTiles[i]) && trafficModule.IsTileLocked(lockedTiles[i]))
                {
                    trafficModule.Unlock(lockedTiles[i]);
                    tilesToRemove.Add(lockedTiles[i]);
                }
            }

            for (var i = 0; i < tilesToRemove.Count; i++)
            {
                lockedTiles.Remove(tilesToRemove[i]);
            }

            ListPool<int>.Return(tilesToRemove);
        }

        /// <summary>
        /// Locks each tile with a direction. The first tile gets the vehicle's forward; each later
        /// tile i gets the unit vector from tile i toward tile i−1, so tiles A, B, C get forward,
        /// A−B and B−C normalized. The two-tile branch yields the same second direction the loop
        /// would. Only successful locks are recorded.
        /// </summary>
        private void LockTiles(List<int> tiles)
        {
            if (tiles.Count == 0)
                return;
            var directions = ListPool<Vector3>.Get();
            // they first set will always be the vehicle's forward direction
            if (tiles.Count == 1)
            {
                directions.Add(transform.forward);
            }
            else
            {
                directions.Add(transform.forward);
                // calculate lock direction for the next tiles
                if (tiles.Count > 2)
                {
                    for (var i = 1; i < tiles.Count; i++)
                    {
                        var prev = Tile.GetPosition(tiles[i - 1]);
                        var position = Tile.GetPosition(tiles[i]);
                        directions.Add((prev - position).normalized);
                    }
                }
                else
                {
                    var position = Tile.GetPosition(tiles[0]);
                    var next = Tile.GetPosition(tiles[1]);
                    directions.Add((position - next).normalized);
                }
            }

            // do the lock
            for (var i = 0; i < tiles.Count; i++)
            {
                if (trafficModule.TryLockTile(tiles[i], new TrafficTileLocker(vehicle, directions[i])))
                    lockedTiles.Add(tiles[i]);
            }

            ListPool<Vector3>.Return(directions);
        }

        public void FixedUpdate()
        {
            var speedModifier = 1.0f;
            var nextTile = agentMover.GetTileInFrontOfMover();
            occupiedTiles = agentMover.GetOccupiedTiles();
            var numOccupiedTiles = occupiedTiles.Count;

            // With no tile ahead, the vehicle gets its full speed back and keeps locks only on the
            // tiles it covers. It skips the state machine and the heating.
            if (nextTile == -1)
            {
                // clear previous clipping
                vehicle.OverrideMaxSpeed(vehicle.maxSpeed);
                // release other locks as well
                ReleaseLocks(occupiedTiles);
                return;
            }


            // part of intersection; immediately lock them?
            var here = Tile.GetIndex(transform.position);
            // Entry to an intersection is tried only from Driving. Success starts the crossing. On
            // failure the agent locks the tiles it covers and starts the wait timer. Either way
            // the switch below runs in the same step, so a waiting agent retries at once.
            if (trafficModule.IsIntersection(nextTile) && state == State.Driving)
            {
                currentlyPassingIntersection = nextTile;
                if (trafficModule.TryLockTile(nextTile, new TrafficTileLocker(vehicle, transform.forward)))
                {
                    lockedTiles.Add(nextTile);
                    state = State.DrivingAcrossIntersection;
                }
                else
                {
                    LockTiles(occupiedTiles);
                    state = State.WaitingForIntersectionLock;
                    waitingForIntersectionLock = 0.0f; // start timer
                }
            }

            switch (state)
            {
                case State.WaitingForIntersectionLock:
                {
                    if (trafficModule.TryLockTile(nextTile, new TrafficTileLocker(vehicle, transform.forward)))
                    {
                        lockedTiles.Add(nextTile);
                        state = State.DrivingAcrossIntersection;
                    }
                    else
                    {
                        // After intersectionLockTimeout seconds the agent crosses without the
                        // lock, though it still stands still for this step.
                        if (waitingForIntersectionLock >= intersectionLockTimeout)
                        {
                            Debug.Log("Intersection lock could not be acquired after " + intersectionLockTimeout +
                                      " seconds - continuing without lock!");
                            state = State.DrivingAcrossIntersection;
                        }

                        // Inside FixedUpdate, Unity's deltaTime is the fixed step, so this counts
                        // physics time.
                        waitingForIntersectionLock += Time.deltaTime;
                    }

                    // dont move forward when waiting for locks
                    speedModifier = 0.0f;
                    break;
                }
                case State.DrivingAcrossIntersection:
                {
                    // The lock on the intersection stays held until the next Driving step releases
                    // it.
                    if (currentlyPassingIntersection != nextTile)
                    {
                        currentlyPassingIntersection = -1;
                        state = State.Driving;
                    }

                    break;
                }
                // check intersection and release locks for tiles behind the train wagons
                case State.Driving:
                {
                    // Locks on the tile ahead and on tiles still covered are kept; every other
                    // held lock is released.
                    var excluded = ListPool<int>.Get();
                    excluded.Add(nextTile);
                    for (var i = 0; i < numOccupiedTiles; i++)
                        excluded.Add(occupiedTiles[i]);
                    ReleaseLocks(excluded);
                    ListPool<int>.Return(excluded);
                    // Stops behind a tile that another vehicle has locked while heading roughly
                    // the same way.
                    if (trafficModule.TryGetLocker(nextTile, out var locker) &&
                        locker.vehicle != vehicle &&
                        Vector3.Dot(transform.forward, locker.direction) >= directionDotThreshold)
                    {
                        speedModifier = 0.0f;
                    }
                    else
                    {
                        if (activateGhostModeWhenNoConnectivityTile)
                        {
                            // While ghosted, the vehicle ignores heat. Ghost mode ends only
                            // through OnDestroy.
                            if (_ghostModeIsActive)
                            {
                                speedModifier = heatSpeedClampMin;
                                break;
                            }

                            if (_tileCheckedForExistence != nextTile)
                            {
                                _tileCheckedForExistence = nextTile;
                                // A tile ahead that is neither on the layer nor a tunnel switches
                                // ghost mode on; the speed stays at 1 for this step.
                                if (!trafficModule.layer.At(nextTile)
                                    && (!_tunnelBridgeModule || !_tunnelBridgeModule.HasTunnel(nextTile))
                                   )
                                {
                                    SetGhostModeActive(true);
                                    break;
                                }
                            }
                        }

                        var heat = trafficModule.GetHeat(nextTile);
                        // Heat 0.6 gives 0.4. Heat 0.9 gives 0.1, which is clamped up to 0.25 with
                        // the defaults.
                        speedModifier = Mathf.Clamp(1 - heat, heatSpeedClampMin, heatSpeedClampMax);
                    }

                    break;
                }
            }

            // heat up all tiles we are currently occupying (minus clipping slowdown so that its not run into it)
            for (var i = 0; i < numOccupiedTiles; i++)
            {
                trafficModule.HeatUp(occupiedTiles[i]);
            }

            debugSpeedModifier = speedModifier;
            debugNextTile = nextTile;

            // The cap is recomputed from maxSpeed each step, so modifiers never compound.
            vehicle.OverrideMaxSpeed(vehicle.maxSpeed * speedModifier);
        }

        /// <summary>
        /// Does nothing if the mode is unchanged; otherwise swaps the shared material of the
        /// vehicle's renderer and of each train wagon.
        /// </summary>
        private void SetGhostModeActive(bool value)
        {
            if (_ghostModeIsActive == value)
                return;
            _ghostModeIsActive = value;
            if (_visualizationManager != null)
                _visualizationManager.GetVehicleRenderer().sharedMaterial = value ? transparentMaterial : defaultMaterial;

            if (_trainVehicle)
            {
                foreach (var wagon in _trainVehicle.wagons)
                {
                    wagon.SetRendererSharedMaterial(value ? transparentMaterial : defaultMaterial);
                }
            }
        }
    }
}

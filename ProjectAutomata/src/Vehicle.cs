/*
 * Runs one Job at a time on a game object that also carries an IMover, tying the vehicle to a
 * fleet, an owner and a network looked up by name. Create builds an instance from a prefab and
 * records what the savegame needs to rebuild it. ExecuteJob and CancelJob swap the active job.
 * Each UpdateVehicle call advances that job, hands the vehicle back to its fleet once the job ends
 * or the mover reports broken, and then ticks the IVehicleMainThreadUpdate components gathered in
 * Awake. Saving copies the transform into fields, and loading restores it and blocks updates from
 * OnSavegameDeserialize until AfterSavegameLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameEntityObject]
    [RequireComponent(typeof(IMover))]
    public class Vehicle : MonoBehaviour, IActorOwned {
        /// <summary>
        /// Movement speed in units per second
        /// </summary>
        [Header("Configuration")]
        public float maxSpeed = 1.5f;
        /// <summary>
        /// A value of -1 means no override, so GetMaxSpeed falls back to maxSpeed; the comparison
        /// is exact, so only -1 itself counts as unset.
        /// </summary>
        [SavegameSerialized]
        protected float _maxSpeedOverride = -1.0f;
        public float acceleration = 0.25f;

        public string vehicleName;

        private LazyComponentRef<VehicleFadingVisualization> _fadingViz;

        [SerializeField, SavegameSerialized]
        protected JITVehicleFleet _fleet;

        public JITVehicleFleet fleet {
          set {
            _fleet = value;
          }
          get {
            return _fleet;
          }
        }
        [SavegameSerialized]
        public ushort id;

        [SerializeField, SavegameSerialized]
        public VehicleQueue queue;

        public Job activeJob => _activeJob;

        public VehicleFadingVisualization fadingViz {
            get { return _fadingViz.Get(this); }
        }

        private IMover _mover;
        /// <summary>
        /// Resolved with GetComponent on first access and cached after that.
        /// </summary>
        public IMover mover {
            get {
                if (_mover == null) {
                    _mover = GetComponent<IMover>();
                }
                return _mover;
            }
        }

        private PathfinderInstance _astar;

        /// <summary>
        /// Taken from the network's vehiclePathfinder on first access, so it depends on networkName
        /// being set by then.
        /// </summary>
        public PathfinderInstance astar {
            get {
                if (_astar == null) {
                    _astar = networkManager.vehiclePathfinder;
                }

                return _astar;
            }
        }

        /// <summary>
        /// Filled once in Awake; components added later are not ticked by UpdateVehicle.
        /// </summary>
        private List<IVehicleMainThreadUpdate> _mainThreadUpdateList =
            new List<IVehicleMainThreadUpdate>();

        /// <summary>
        /// Set in Create to the prefab identifier and the owner's GUID, in the same order as
        /// Create's parameters.
        /// </summary>
        [SavegameConstructorParams]
        protected object[] constructorParams;

        [SerializeField, SavegameSerialized]
        protected Job _activeJob;

        [NonLocalizedField]
        public string networkName;

        [SerializeField, Header("Debugging")]
        private bool writeJobDebug = false;
        /// <summary>
        /// Refreshed by UpdateVehicle only while writeJobDebug is on, and reads "NULL" when there
        /// is no job.
        /// </summary>
        [SerializeField, Multiline]
        private string jobDebug;

        private NetworkManager _networkManager;

        /// <summary>
        /// Looked up from World.Networks by networkName on first access and cached; a later change
        /// to networkName does not replace a network already found.
        /// </summary>
        public NetworkManager networkManager {
            get {
                if (_networkManager == null) {
                    _networkManager = World.Networks.GetNetwork(networkName);
                }

                return _networkManager;
            }
        }

        private IProductStorage _productStorage;

        public IProductStorage productStorage {
            get {
                if (_productStorage == null) {
                    _productStorage = GetComponent<IProductStorage>();
                }

                return _productStorage;
            }
        }

        [SerializeField]
        protected IActor owner;

        [SerializeField]
        protected Vehicle _prefab;
        [SavegameSerialized]
        protected Vector3 _save_position;
        [SavegameSerialized]
        protected Quaternion _save_rotation;

        /// <summary>
        /// Set by OnSavegameDeserialize and cleared by AfterSavegameLoad; while set, UpdateVehicle
        /// returns at once, so no job advances before it is restored.
        /// </summary>
        private bool savegameUpdateLock = false;

        public event Action onVehicleAfterSavegameLoad;
        public event Action<IActorOwned, IActor, IActor> onOwnerChanged;

        /// <summary>
        /// Calling with no argument passes -1 and so clears the override.
        /// </summary>
        public void OverrideMaxSpeed(float speed = -1.0f) {
            _maxSpeedOverride = speed;
        }

        /// <summary>
        /// For example, after OverrideMaxSpeed(3) this returns 3; after OverrideMaxSpeed() it
        /// returns maxSpeed, 1.5 by default.
        /// </summary>
        public float GetMaxSpeed() {
            return _maxSpeedOverride == -1.0f ? this.maxSpeed : this._maxSpeedOverride;
        }

        public Vehicle prefab {
            get { return _prefab; }
        }

        [SavegameEntityConstructor]
        public static Vehicle Create(Vehicle prefab, IActor owner) {
            Vehicle truckPrefab = Instantiate(prefab);
            truckPrefab.constructorParams = new object[] {
                SavegamePrefabIdentifier.Create(prefab),
                GuidMapper.instance.GetGUIDForObject(owner)
            };

            truckPrefab.transform.parent = SceneFolders.GetFolder("VehicleFolder");
            truckPrefab._prefab = prefab;
            truckPrefab.owner = owner;

            // The tech tree component is optional and is initialized only when present.
            TechTreeUser techTreeUser = truckPrefab.GetComponent<TechTreeUser>();
            if (techTreeUser) {
                techTreeUser.Initialize();
            }

            // Runs after owner and prefab are set, so each receiver's OnCreated sees a fully set
            // up vehicle.
            Utils.Invoke<Vehicle, IVehicleCreatedCallbackReceiver>(truckPrefab, (receiver, built) => {
                receiver.OnCreated(built);
            });

            return truckPrefab;
        }

        public virtual void Awake() {
            GetComponents(_mainThreadUpdateList);
        }

        /// <summary>
        /// Cancelling first stops the job and the mover; the vehicle goes back to its fleet only if
        /// the fleet still lists it, and the VehicleManager is told only when an instance exists.
        /// </summary>
        public virtual void OnDestroy() {
            CancelJob();

            if (_fleet != null && _fleet.ContainsVehicle(this)) {
                _fleet.ReturnVehicle(this);
            }

            if (ManagerBehaviour<VehicleManager>.instance != null) {
                ManagerBehaviour<VehicleManager>.instance.VehicleWasDestroyed(this);
            }
        }

        /// <summary>
        /// Vehicle has no Update of its own, so this must be called from outside once per tick.
        /// </summary>
        public virtual void UpdateVehicle() {
            if (savegameUpdateLock) {
                return;
            }

            if (_activeJob != null) {
                // A false return from Job.Update ends the job, and so does a broken mover. Either
                // way the job goes back to its pool before the reference is dropped, and the
                // vehicle is returned to its fleet.
                if (!_activeJob.Update() || mover.isBroken) {
                    if (mover.isBroken) {
                        Debug.Log("Cleaned up broken vehicle");
                    }

                    _activeJob.ReturnToPool();
                    _activeJob = null;
                    _fleet.ReturnVehicle(this);
                }
            }

            if (writeJobDebug) {
                jobDebug = _activeJob == null ? "NULL" : _activeJob.GenerateJobDebug();
            }

            // Runs every tick, whether or not a job is active.
            for(int i = 0; i < _mainThreadUpdateList.Count; i++) {
                _mainThreadUpdateList[i].MainThreadUpdate();
            }
        }

        /// <summary>
        /// A null job is logged and ignored, leaving any current job running; otherwise the old job
        /// is cancelled and the mover stopped before the new job is initialized with this vehicle.
        /// </summary>
        public void ExecuteJob(Job job) {
            if (job == null) {
                Debug.LogError("Vehicle was asked to execute job which is null?");
                return;
            }

            CancelJob();

            job.Initialize(this);
            _activeJob = job;
        }

        /// <summary>
        /// The mover is stopped even when there is no job.
        /// </summary>
        public void CancelJob() {
            if (_activeJob != null) {
                _activeJob.CancelJob();
                _activeJob = null;
            }

            mover.Stop();
        }

        public void SetId(ushort id) {
          this.id = id;
        }

        /// <summary>
        /// Only the transform is captured here; other state is saved through its SavegameSerialized
        /// attributes.
        /// </summary>
        public virtual void OnSavegameSerialize() {
            _save_position = transform.position;
            _save_rotation = transform.rotation;
        }

        /// <summary>
        /// The update lock is set before registering with VehicleManager, so UpdateVehicle stays
        /// idle until AfterSavegameLoad.
        /// </summary>
        public virtual void OnSavegameDeserialize() {
            transform.position = _save_position;
            transform.rotation = _save_rotation;
            savegameUpdateLock = true;

            ManagerBehaviour<VehicleManager>.instance.Register(this);
        }

        /// <summary>
        /// Listeners get the vehicle, the previous owner and the new one; the event fires even when
        /// both owners are the same.
        /// </summary>
        public void ChangeOwner(IActor newOwner)
        {
            IActor oldOwner = owner;
            owner = newOwner;

            if (onOwnerChanged != null)
            {
                onOwnerChanged(this, oldOwner, newOwner);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IActor GetOwner() {
            return owner;
        }

        /// <summary>
        /// GetComponentsInChildren without arguments skips inactive children, so their renderers
        /// keep their state.
        /// </summary>
        public void ToggleRenderers(bool active) {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
            foreach (Renderer curr in rendererComponents) {
                curr.enabled = active;
            }
        }

        /// <summary>
        /// The finally block clears the update lock even when the job or a listener throws, so a
        /// failed restore does not freeze the vehicle; the exception is only logged.
        /// </summary>
        public void AfterSavegameLoad() {
            try {
                _activeJob?.AfterSavegameLoad();

                if (onVehicleAfterSavegameLoad != null) {
                    onVehicleAfterSavegameLoad();
                }
            } catch (Exception exc) {
                Debug.LogError("Vehicle exception in AfterSavegameLoad:");
                Debug.LogException(exc);
            } finally {
                savegameUpdateLock = false;
            }
        }

        /// <summary>
        /// False whenever no job is active.
        /// </summary>
        public bool IsGoingHome() {
            return _activeJob != null && _activeJob.IsGoingHome();
        }
    }
}

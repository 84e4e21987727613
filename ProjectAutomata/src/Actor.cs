/*
 * Ties a player or NPC actor to the IActorComponent behaviours on its children and exposes them
 * through typed lookups such as money or techTree. Awake creates the building collection, then
 * records and maps every child component, and only after that calls OnActorAwake on each one, so a
 * component can look up its siblings while it wakes. When the world becomes ready, the optional
 * shared pathfinder asset is cloned before the components are notified. The clone is destroyed
 * together with the actor, and loading a savegame rebuilds the building collection from the saved
 * ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class Actor : MonoBehaviour, IActor, IDemolishAuthorization, IWorldReadyListener {
        [SavegameSerialized]
        [SerializeField]
        protected string _actorName;         // name of player or NPC

        [SerializeField]
        protected Color _color;              // color to apply to buildings etc. (e.g. player color)

        [SerializeField]
        private int _id;                     // unique id for IDs

        [SerializeField]
        private bool _infiniteManualDestinations;

        /// <summary>
        /// Template asset. OnWorldBecameReady clones it into _sharedPathfinderInstance, and only
        /// the clone is exposed through sharedPathfinder and destroyed in OnDestroy.
        /// </summary>
        [SerializeField]
        private AiSharedPathfinder _sharedPathfinder;

        [SavegameSerialized]
        protected IActorBuildingCollection _buildings;

        private AiSharedPathfinder _sharedPathfinderInstance;

        /// <summary>
        /// Every IActorComponent found under this actor at Awake, in GetComponentsInChildren order;
        /// this list drives both the OnActorAwake and the OnWorldBecameReady broadcasts.
        /// </summary>
        private List<IActorComponent> _components = new List<IActorComponent>();
        /// <summary>
        /// Lookup cache filled by Get. It holds only successful lookups, keyed by concrete type and
        /// by the interfaces that derive from IActorComponent.
        /// </summary>
        private Dictionary<Type, IActorComponent> _componentMap = new Dictionary<Type, IActorComponent>();

        [SavegameConstructorParams]
        protected object[] _constructorParameters = new object[0];

        public virtual void OnSavegameSerialize() {}
        public virtual void OnSavegameDeserialize() {}

        public virtual void AfterSavegameLoad() {
            // Turns the saved building ids back into buildings; _buildings already exists because
            // Awake created it.
            _buildings.InitializeAfterSavegameLoad();
        }

        protected virtual void Awake() {
            // The collection is created before any component wakes, so OnActorAwake
            // implementations can already use buildings.
            _buildings = InitializeBuildingCollection();
            InitializeComponents();
        }

        protected virtual void OnDestroy() {
            DestroyImmediate(_sharedPathfinderInstance);
        }

        protected virtual IActorBuildingCollection InitializeBuildingCollection() {
            return new ActorBuildingCollection();
        }

        private void InitializeComponents() {
            foreach (IActorComponent component in GetComponentsInChildren<IActorComponent>()) {
                _components.Add(component);
                InitializeComponentMap(component.GetType());
            }

            // This loop runs only after every component has been listed and mapped, so
            // OnActorAwake can Get any sibling, as ActorBuildingQueue does with
            // ActorPlacementFinder.
            foreach (IActorComponent component in _components) {
                component.OnActorAwake(this);
            }
        }

        private void InitializeComponentMap(Type type) {
            Get(type); // Adds a direct mapping

            Type baseType = typeof(IActorComponent);
            // Each key gets whatever GetComponentInChildren returns first for that type, so when
            // two components share an interface, the one found first in the hierarchy is the one
            // mapped.
            foreach (Type iface in type.GetInterfaces()) {
                if (baseType.IsAssignableFrom(iface) && iface != baseType) {
                    Get(iface);
                }
            }
        }

        public override string ToString() {
            // Example: id 7 and name Red give "{ Id: 7, Name: 'Red' }"; the doubled braces write
            // literal braces.
            return $"{{ Id: {_id}, Name: '{_actorName}' }}";
        }


        #region IActor

        public int id {
            get { return _id; }
            protected set { _id = value;}
        }

        public string actorName {
            get { return _actorName; }
            set{ _actorName = value;}
        }

        public Color color {
            get { return _color; }
            set { _color = value; }
        }

        public bool infiniteManualDestinations {
            get { return _infiniteManualDestinations; }
        }

        public IAiSharedPathfinder sharedPathfinder {
            // Null until OnWorldBecameReady runs, and stays null when no template is assigned.
            get { return _sharedPathfinderInstance; }
        }

        public IActorBuildingCollection buildings {
            get { return _buildings; }
        }

        /// <summary>
        /// Returns the IMoneyAgent for those Actor types that derive from IMoneyAgent, null otherwise.
        /// </summary>
        public IMoneyAgent money {
            get { return this.Get<IMoneyAgent>(); }
        }

        public ITechTreeAgent techTree {
            get { return this.Get<ITechTreeAgent>(); }
        }

        public ITechTreeLogistics techTreeLogistics {
            get { return this.Get<ITechTreeLogistics>(); }
        }

        public IContractsAgent contracts {
            get { return this.Get<IContractsAgent>(); }
        }

        public ILoansAgent loans {
            get { return this.Get<ILoansAgent>(); }
        }

        public IActorModifiers modifiers {
            get { return this.Get<IActorModifiers>(); }
        }

        public IWorldEventAgent worldEvents {
            get { return this.Get<IWorldEventAgent>(); }
        }

        public ILogisticNetworkAgent logisticNetwork {
            get { return this.Get<ILogisticNetworkAgent>(); }
        }

        /// <summary>
        /// Returns the cached component when there is one; otherwise it searches the children and
        /// caches a hit. A miss is not cached, so each call for a missing component searches again
        /// and returns null.
        /// </summary>
        public IActorComponent Get(Type actorComponentType) {
            if (!_componentMap.TryGetValue(actorComponentType, out IActorComponent component)) {
                component = GetComponentInChildren(actorComponentType) as IActorComponent;
                if (component == null) {
                    return null;
                }

                _componentMap[actorComponentType] = component;
            }

            return component;
        }

        public T Get<T>() {
            // Casts through object so that any T compiles; for an interface or class T, a missing
            // component gives null.
            return (T)(object)Get(typeof(T));
        }

        public bool Has(Type actorComponentType) {
            // Checks only the cache, so a type counts as present only after Awake mapped it or an
            // earlier Get found it.
            return _componentMap.ContainsKey(actorComponentType);
        }

        public bool Has<T>() {
            return Has(typeof(T));
        }

        public virtual void Kill() {
            // The actor is deregistered first; Unity's Destroy then removes the GameObject at the
            // end of the frame, not immediately.
            ManagerBehaviour<ActorManager>.instance.DeregisterActor(this);
            Destroy(gameObject);
        }
        #endregion IActor.

        public virtual bool TryGetDifficultyParametersOverride(out DifficultyParameters difficultyParametersOverride) {
            difficultyParametersOverride = null;
            return false;
        }

        #region IDemolishAuthorization
        public virtual bool CanDemolishBuilding(IActor actor, Building building) {
            // By default, each actor can only demolish their own buildings
            return ReferenceEquals(actor, this);
        }

        public virtual bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile) {
            return ReferenceEquals(actor, this);
        }

        public virtual bool CanChangeTraversability(IActor actor, ConnectivityNetwork network, int tile) {
            // Uses the network demolition rule, so overriding CanDemolishNetwork also changes this
            // permission unless this method is overridden too.
            return CanDemolishNetwork(actor, network, tile);
        }
        #endregion IDemolishAuthorization

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame) {
            //Copy the shared pathfinder scriptable object
            if (_sharedPathfinder) {
                // The clone is made before the components are notified, so they can use
                // sharedPathfinder in their own OnWorldBecameReady.
                _sharedPathfinderInstance = Instantiate(_sharedPathfinder);
                _sharedPathfinderInstance.Initialize();
            }
            
            //Initialize the components
            foreach (IActorComponent actorComponent in _components) {
                // Each component is isolated: its exception is logged with the component type and
                // actor name, and the remaining components are still initialized.
                try {
                    actorComponent.OnWorldBecameReady(isLoadedFromSavegame);
                } catch (Exception exception) {
                    Debug.LogError(
                        $"Error while initializing component {actorComponent.GetType()} of {actorName}.");
                    Debug.LogException(exception);
                }
            }
        }
    }
}

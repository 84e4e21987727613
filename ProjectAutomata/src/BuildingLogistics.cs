/*
 * Holds a building's logistics profile: which products it accepts and provides, who may use it,
 * and its logistics options, all stored through savegame serialization. Other logistics code asks
 * CanAccess, Accepts and Provides. UpdateLogistics rewrites the two product lists and raises
 * events so listeners can refresh. Awake can fill both lists with every product asset and gathers
 * any ILogisticsAcceptControl components, which then take over the Accepts decision. Start raises
 * optionsChanged once so subscribers see the loaded options, and WriteMySettingsTo copies the
 * options and the manual-mode flag to another building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Logistic properties of a building. Provides accept and request loading/unloading capabilities.
    /// </summary>
    [SavegameEntityComponent]
    public class BuildingLogistics : BuildingBehaviour, ILogisticsUser, ICopyableSettings
    {
        /// <summary>
        /// Only the starting capacity of the accepted and outgoing lists; they can still grow past
        /// it.
        /// </summary>
        const int INTERNAL_COLLECTION_CAPACITY = 10;
        public event Action onAcceptedUpdated;
        public event Action onOutgoingUpdated;
        public event Action onLogisticsUpdated;
        public event Action<ILogisticsUser, LogisticsUserOptions> optionsChanging;
        public event Action<ILogisticsUser, LogisticsUserOptions> optionsChanged;

        [Header("Runtime Debug")]
        [SavegameSerialized]
        public List<ProductDefinition> acceptedProducts = new List<ProductDefinition>(INTERNAL_COLLECTION_CAPACITY);
        [SavegameSerialized]
        public List<ProductDefinition> outgoingProducts = new List<ProductDefinition>(INTERNAL_COLLECTION_CAPACITY);

        LazyComponentRef<IConnectionManager> _connectionManager;
        LazyComponentRef<IProductStorage> _productStorage;
        LazyComponentRef<ILogisticAccessControl> _logisticAccessControl;
        LazyComponentRef<IWarehouseClient> _warehouseClient;
        /// <summary>
        /// Stays null unless Awake finds at least one accept control; null makes Accepts fall back
        /// to the product lists.
        /// </summary>
        List<ILogisticsAcceptControl> _logisticAcceptControls;
        LazyComponentRef<VehicleQueue> _vehicleQueue;
    
        /// <summary>
        /// Flag set; the setter treats a cleared AUTO_WH bit as an explicit choice of manual mode.
        /// </summary>
        [SavegameSerialized]
        LogisticsUserOptions _options;

        /// <summary>
        /// Set to true when options lose the AUTO_WH bit, and copied by WriteMySettingsTo; the
        /// setter never clears it, so switching back to automatic leaves it true.
        /// </summary>
        [SavegameSerialized]
        bool _explicitManualMode;

        [SerializeField]
        [FormerlySerializedAs("_canAcceptAndProvideAll")]
        public bool canAcceptAndProvideAll = false;

        /// <summary>
        /// Within this class it is read only by CheckOwnerAccess, which CanAccess falls back to
        /// when no access control component exists.
        /// </summary>
        public bool isOnlyAccessibleForOwner;

        public IActor owner => building.buildingOwner;
        public VehicleQueue queue => _vehicleQueue.Get(this);
        /// <summary>
        /// Yields null when building is null instead of throwing.
        /// </summary>
        public string userName => building?.buildingName;
        public string entityName => userName;
        public IConnectionManager connectionManager => _connectionManager.Get(this);
        public IProductStorage productStorage => _productStorage.Get(this);
        public IWarehouseClient warehouseClient => _warehouseClient.Get(this);
        public List<ProductDefinition> accepted => acceptedProducts;
        public List<ProductDefinition> outgoing => outgoingProducts;

        public LogisticsUserOptions options
        {
            get => _options;
            set
            {
                // Assigning an equal value does nothing: no events fire and the manual flag is
                // left alone.
                if (_options != value)
                {
                    // optionsChanging receives the new value while _options still holds the old
                    // one, so listeners can compare both.
                    optionsChanging?.Invoke(this, value);

                    _options = value;
                    optionsChanged?.Invoke(this, _options);

                    //user explicitly selected manual, remember to not override it automatically
                    if ((_options & LogisticsUserOptions.AUTO_WH) == 0)
                    {
                        _explicitManualMode = true;
                    }
                }
            }
        }

        public bool explicitManualMode => _explicitManualMode;
        bool ILogisticsUser.canAcceptAndProvideAll => canAcceptAndProvideAll;

        /// <summary>
        /// Check if a given actor can interact with this building at all.
        /// </summary>
        public bool CanAccess(IActor actor)
        {
            // An access control component, when present, decides alone; the owner rule is only the
            // fallback.
            var access = _logisticAccessControl.Get(this);
            if(access != null)
                return access.CanAccess(actor);
            
            return CheckOwnerAccess(actor); //default check
        }

        public bool CheckOwnerAccess(IActor actor)
        {
            // True when the building is open to everyone or when actor is the very same object as
            // the owner; with a null owner, only a null actor matches.
            return !isOnlyAccessibleForOwner || ReferenceEquals(actor, building.buildingOwner);
        }

        /// <summary>
        /// Check if the a given actor can accept the resource from another actor at this building.
        /// </summary>
        public bool Accepts(IActor actor, ProductDefinition definition)
        {
            // When accept controls exist, the product lists and canAcceptAndProvideAll are
            // ignored: one control saying yes is enough, and no yes means rejection.
            if (_logisticAcceptControls != null)
            {
                foreach (var control in _logisticAcceptControls)
                {
                    if (control.CanAccept(actor, definition))
                    {
                        return true;
                    }
                }

                return false;
            }

            // Without controls, accept-all wins; otherwise definition must be found in the
            // accepted list through ContainsReference.
            return canAcceptAndProvideAll ? true : acceptedProducts.ContainsReference(definition);
        }

        /// <summary>
        /// Check if this building provides a resource that the other actor could request.
        /// </summary>
        public bool Provides(IActor actor, ProductDefinition definition)
        {
            // Unlike Accepts, accept controls play no part here and actor is not used.
            return canAcceptAndProvideAll || outgoingProducts.ContainsReference(definition);
        }
    
        /// <summary>
        /// Updates the internal accept and provide lists.
        /// </summary>
        public void UpdateLogistics(List<ProductDefinition> acceptedProducts, List<ProductDefinition> outgoingProducts)
        {
            // A null argument means every ProductDefinition asset from GameData; that list is
            // borrowed from ListPool and flagged so it can be returned afterwards.
            var wasAccepted = false;
            if (acceptedProducts == null)
            {
                acceptedProducts = ListPool<ProductDefinition>.Get();
                GameData.instance.GetAssets(acceptedProducts);
                wasAccepted = true;
            }

            var wasOutgoing = false;
            if (outgoingProducts == null)
            {
                outgoingProducts = ListPool<ProductDefinition>.Get();
                GameData.instance.GetAssets(outgoingProducts);
                wasOutgoing = true;
            }

            // Each list is rewritten only when ListReferenceEquality reports a difference, so
            // identical input raises no per-list event.
            var updatedAccepted = !acceptedProducts.ListReferenceEquality(this.acceptedProducts);
            var updatedOutgoing = !outgoingProducts.ListReferenceEquality(this.outgoingProducts);

            if (updatedAccepted)
            {
                // Contents are copied instead of keeping the caller's reference, so callers may
                // reuse or pool their list after the call, as CustomDeliveryHelper does.
                this.acceptedProducts.Clear();
                foreach (var product in acceptedProducts)
                {
                    this.acceptedProducts.Add(product);
                }
                onAcceptedUpdated?.Invoke();
            }
        
            // Returned only after the copy above, since a pooled list can be handed out and
            // changed again.
            if (wasAccepted)
            {
                ListPool<ProductDefinition>.Return(acceptedProducts);
            }

            if (updatedOutgoing)
            {
                this.outgoingProducts.Clear();
                foreach (var product in outgoingProducts)
                {
                    this.outgoingProducts.Add(product);
                }
                onOutgoingUpdated?.Invoke();
            }
        
            if (wasOutgoing)
            {
                ListPool<ProductDefinition>.Return(outgoingProducts);
            }

            // Raised on every call, even when neither list changed.
            onLogisticsUpdated?.Invoke();
        }

        void Awake()
        {
            //accept and provide everything
            if (canAcceptAndProvideAll)
            {
                UpdateLogistics(null, null);
            }

            // Temporary pooled list; its items are copied into a list this component owns before
            // the pooled list goes back.
            var acceptControlList = ListPool<ILogisticsAcceptControl>.Get();
            GetComponents(acceptControlList);
            if (acceptControlList.Count > 0)
            {
                //only create a list if there are actually accept controls present
                //we can skip the virtual call completely then
                _logisticAcceptControls = new List<ILogisticsAcceptControl>();
                foreach (var acceptControl in acceptControlList)
                {
                    _logisticAcceptControls.Add(acceptControl);
                }
            }
            ListPool<ILogisticsAcceptControl>.Return(acceptControlList);
        }

        void Start()
        {
            //fire event after Awake or other scripts might still customize things
            optionsChanged?.Invoke(this, options);
        }

        public void WriteMySettingsTo(object other)
        {
            // Settings are copied only onto another BuildingLogistics; any other target is
            // ignored.
            BuildingLogistics otherBL = other as BuildingLogistics;
            if (!otherBL)
                return;

            // Going through the property fires the change events on the target and may set its
            // manual flag, which the next line then overwrites with this building's value.
            otherBL.options = _options;
            otherBL._explicitManualMode = _explicitManualMode;
        }
    }
}

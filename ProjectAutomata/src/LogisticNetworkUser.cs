using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// A module attached to a depot endpoint. It registers with its owner's logistic network and
    /// moves goods over two fleets: the logistic fleet and the endpoint fleet.
    /// </summary>
    public class LogisticNetworkUser : TransportManagerUser, ITransportRequestValidatorBehaviour, ILateWorldReadyListener, IBuildingBuiltCallbackReceiver
    {
        public SVGImporter.SVGAsset graphIcon;

        public TransportRequestPaymentHandlerBehaviour logisticPaymentHandler;

        public JITVehicleFleet logisticFleet;
        public JITVehicleFleet endpointFleet;

        private LazyComponentRef<BuildingOutline> _outline;

        private bool _initialized;
        private bool _registered;

        /// <summary>
        /// Each network comes from its fleet's vehicle prefab, so both fleets must be assigned.
        /// </summary>
        public NetworkManager logisticNetwork => logisticFleet.vehiclePrefab.networkManager;
        public NetworkManager endpointNetwork => endpointFleet.vehiclePrefab.networkManager;

        public LogisticNetworkEndpoint moduleOwnerEndpoint { get; private set; }

        public BuildingOutline outline => _outline.Get(building);

        /// <summary>
        /// Passes null to get the capacity that does not depend on a particular product.
        /// </summary>
        public int vehicleCapacity => logisticFleet.GetVehicleCapacity(null);

        public void OnBuilt(Building building)
        {
            Initialize();
        }

        /// <summary>
        /// Uses late world-ready, so the endpoint has already initialized on load before this
        /// module looks it up.
        /// </summary>
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Called on build and on late world-ready; only the first call initializes, and a user
            // whose network was not ready on build is registered here.
            Initialize();
        }

        private void Initialize()
        {
            if (!_registered)
                _registered = RegisterUser();
            if (_initialized)
                return;
            _initialized = true;

            building.onDemolish += OnDemolished;
            building.onOwnerChanged += OnOwnerChanged;

            moduleOwnerEndpoint = building.module.moduleOwner.GetComponent<LogisticNetworkEndpoint>();

            if(!moduleOwnerEndpoint)
            {
                Debug.LogError("Module owner of a logistic network user must be a logistic network endpoint");
                // Registration and event hooks are already done at this point, but no road path to
                // the endpoint is added.
                return;
            }

            // Adds a road path to the endpoint's logistics. HasPath checks then decide whether the
            // module is connected.
            transport.AddPath(moduleOwnerEndpoint.logistics, ConnectivityNetworks.Road);
        }

        private void OnDemolished(Building building, IActor demolisher, IActor owner)
        {
            // Deregisters from the owner passed to the event, not from the current building owner.
            owner.logisticNetwork.DeregisterUser(this);
        }

        private void OnOwnerChanged(IActorOwned building, IActor oldOwner, IActor newOwner)
        {
            // The old owner is dereferenced without a null check; the new owner may be null.
            oldOwner.logisticNetwork.DeregisterUser(this);
            if (newOwner != null)
                newOwner.logisticNetwork.RegisterUser(this);
        }

        private void OnDestroy()
        {
            building.onDemolish -= OnDemolished;
            building.onOwnerChanged -= OnOwnerChanged;
        }

        public bool CanBeDiscovered(IActor owner)
        {
            return owner == building.buildingOwner;
        }

        /// <summary>
        /// Returns true if the logistic network user can provide the specified product to the logistic network
        /// </summary>
        public bool CanProvide(ProductDefinition def, bool ignoreRequests = true)
        {
            // If connection to logistic network endpoint does not yet exist or the owner cannot provide the product it is not possible to request it
            if (!transport.HasPath(moduleOwnerEndpoint.logistics, endpointNetwork) || !moduleOwnerEndpoint.CanProvide(def, ignoreRequests))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true if the logistic network user is connection to its logistic network endpoint
        /// </summary>
        public bool IsConnectedToOwner()
        {
            return moduleOwnerEndpoint && transport.HasPath(moduleOwnerEndpoint.logistics, endpointNetwork);
        }

        /// <summary>
        /// Enqueues a logistic network transport request to transport the desired amount of the specified product from the endpoint to this logistic network user.
        /// Keep in mind that the logistic network user can only request enough space for one vehicle!
        /// </summary>
        /// <param name="destination">Destination must be a logistic which is part of the same logistic network this logistic network user is in!</param>
        public TransportRequestHandle RequestFromEdnpoint(BuildingLogistics destination, ProductDefinition product, int amount)
        {
            // Picks up from this building into destination over the endpoint network, paid by the
            // standard handler.
            return transport.EnqueueRequest(TransportRequestType.PICKUP_FROM, building.logistics, destination, endpointNetwork, product, amount, this, paymentHandler);
        }

        /// <summary>
        /// Enqueues a logistic network transport request to transport the desired amount of the specified product from this logistic network user to a logistic network.
        /// </summary>
        /// <param name="destination">Destination must be a logistic which is part of a logistic network (so also of this one)!</param>
        public TransportRequestHandle DeliverToNetwork(BuildingLogistics destination, ProductDefinition product, int amount)
        {
            // Only delivery into the logistic network uses the logistic fleet's network and its
            // own payment handler.
            return transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, destination, logisticNetwork, product, amount, this, logisticPaymentHandler);
        }

        /// <summary>
        /// Enqueues a logistic network transport request to transport the desired amount of the specified product from this logistic network user to the endpoint.
        /// Keep in mind that the logistic network user can only request enough space for one vehicle!
        /// </summary>
        /// <param name="destination">Destination must be a logistic which is part of the same logistic network this logistic network user is in!</param>
        public TransportRequestHandle DeliverToEndpoint(BuildingLogistics destination, ProductDefinition product, int amount)
        {
            return transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, destination, endpointNetwork, product, amount, this, paymentHandler);
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }

        private bool RegisterUser()
        {
            var agent = building.GetOwner().logisticNetwork;
            // Skipped while the network is missing or not ready, so the user stays unregistered
            // until something registers it later.
            if (agent != null && agent.isReady)
                agent.RegisterUser(this);
            return agent != null && agent.isReady;
        }
    }
}

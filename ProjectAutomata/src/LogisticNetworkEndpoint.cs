using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A depot endpoint. It owns the logistic requests made through it and tracks its attached
    /// logistic modules and their prefabs as connected graphs.
    /// </summary>
    public class LogisticNetworkEndpoint : TransportManagerUser, ITransportRequestValidatorBehaviour, IBuildingCreatedCallbackReceiver, IBuildingBuiltCallbackReceiver, IWorldReadyListener
    {
        [SavegameSerialized]
        private List<LogisticRequest> _requests = new List<LogisticRequest>();

        private ILogisticNetworkAgent _logisticNetwork;

        private LazyComponentRef<TransportPriorityResolver> _transportPriority;

        [SavegameSerialized]
        private bool _isPullDisabled;

        public HashSet<Building> connectedGraphs { get; } = new HashSet<Building>();

        public ReadOnlyList<LogisticRequest> requests => new ReadOnlyList<LogisticRequest>(_requests);

        public bool isPullDisabled => _isPullDisabled;

        public List<LogisticNetworkUser> connectedUsers { get; private set; }

        private TransportPriorityResolver transportPriority => _transportPriority.Get(this);

        /// <summary>
        /// This runs on build, or on world-ready after a load. Running it twice would subscribe the
        /// module events twice.
        /// </summary>
        private void Initialize()
        {
            connectedUsers = new List<LogisticNetworkUser>(building.moduleOwner.modules.Count);
            foreach (Module module in building.moduleOwner.modules)
            {
                var connected = module.GetComponent<LogisticNetworkUser>();
                if (connected)
                {
                    connectedUsers.Add(connected);
                    connectedGraphs.Add(connected.building.prefab);
                }
            }
            building.moduleOwner.onModuleBuilt += OnModuleBuilt;
            building.moduleOwner.onModuleRemoved += OnModuleRemoved;
            UpdateRequests();
        }

        private void OnModuleBuilt(Module module)
        {
            var network = module.GetComponent<LogisticNetworkUser>();
            if (network)
            {
                connectedUsers.Add(network);
                connectedGraphs.Add(network.building.prefab);
                UpdateRequests();
            }
        }

        private void OnModuleRemoved(Module module)
        {
            var network = module.GetComponent<LogisticNetworkUser>();
            if (network)
            {
                connectedUsers.Remove(network);
                // The set is rebuilt from the remaining users instead of removing one prefab,
                // because another module may share the same prefab.
                connectedGraphs.Clear();
                foreach (var user in connectedUsers)
                {
                    connectedGraphs.Add(user.building.prefab);
                }
                UpdateRequests();
            }
        }

        public void OnBuilt(Building building)
        {
            Initialize();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
                Initialize();
        }

        public LogisticRequest MakeRequest(ProductDefinition product, int amount)
        {
            // The request is registered with the current owner's network, while cancellation goes
            // through _logisticNetwork, which is set in OnCreated or on an owner change.
            var request = building.GetOwner().logisticNetwork.AddRequest(this, product, amount);

            _requests.Add(request);

            return request;
        }

        public void CancelRequest(LogisticRequest request)
        {
            // Before OnCreated has run there is no network, so nothing is removed, not even the
            // local entry.
            if (_logisticNetwork == null)
                return;

            if (_requests.Remove(request))
                _logisticNetwork.RemoveRequest(request);
        }

        /// <summary>
        /// Returns how much product is currently stored in logistics. This ignores logistics which have a product request as they cannot be
        /// transported anywhere else anymore
        /// </summary>
        /// <param name="product"></param>
        /// <param name="ignoreRequests">Ignore product already used for requests which are in the queue</param>
        public int CountStoredProduct(ProductDefinition product, bool ignoreRequests = true)
        {
            int amount = storage.Count(product);

            if (!ignoreRequests)
            {
                foreach (var request in _requests)
                {
                    if (request.product == product)
                        amount -= request.requestedAmount;
                }
            }

            return Mathf.Max(0, amount);
        }

        /// <summary>
        /// Only is a request has been made for this specific product is the request returns else null.
        /// Note: A LogisticNetworkEndpoint can only request one type of product at a time.
        /// </summary>
        /// <param name="product"></param>
        public LogisticRequest GetRequest(ProductDefinition product)
        {
            foreach (var request in _requests)
                if (request.product == product)
                    return request;

            return null;
        }

        /// <summary>
        /// Indicates if the logistic network endpoint has some amount of the specified items in store.
        /// This ignores logistics which have a product request as they cannot be transported anywhere else anymore
        /// </summary>
        /// <param name="product"></param>
        /// <param name="ignoreRequests">Ignore product already used for requests which are in queue</param>
        public bool CanProvide(ProductDefinition product, bool ignoreRequests = true)
        {
            bool isTransportAllowed = !transportPriority.IsTransportBlocked(product, TransportPriorityResolver.TransportType.LOGISTIC);
            return !_isPullDisabled && isTransportAllowed && CountStoredProduct(product, ignoreRequests) > 0;
        }

        /// <summary>
        /// Returns true if the logistic network has a request for the specified product
        /// </summary>
        /// <param name="product"></param>
        public bool HasRequestForProduct(ProductDefinition product)
        {
            // Only the first matching request is returned, which matches the
            // one-product-per-request rule.
            foreach (var request in _requests)
                if (request.product == product)
                    return true;

            return false;
        }

        /// <summary>
        /// Disables or enabled the logistic endpoint.
        /// A disabled logistic endpoint will not be pulled anymore from the logistic network.
        /// </summary>
        public void SetPullStatus(bool enabled)
        {
            _isPullDisabled = !enabled;
        }

        private void UpdateRequests()
        {
            foreach (var request in _requests)
                request.UpdateGraphs();
        }

        /// <summary>
        /// Unsubscribes before cancelling so no owner-change callback reaches a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            building.onOwnerChanged -= OnOwnerChanged;

            CancelAllRequests();
        }

        private void CancelAllRequests()
        {
            if (_logisticNetwork == null)
                return;

            // Iterates backwards because CancelRequest removes entries from _requests.
            for (int i = _requests.Count - 1; i >= 0; i--)
                CancelRequest(_requests[i]);
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }

        public void OnCreated(Building building)
        {
            _logisticNetwork = this.building.buildingOwner.logisticNetwork;
            this.building.onOwnerChanged += OnOwnerChanged;
        }

        private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            // Requests belong to the old owner's network, so they are cancelled before switching
            // networks. With no new owner, the old network reference is kept.
            CancelAllRequests();

            if(newOwner != null)
                _logisticNetwork = newOwner.logisticNetwork;
        }
    }
}

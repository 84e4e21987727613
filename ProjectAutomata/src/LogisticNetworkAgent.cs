/*
 * Runs the logistic request system for one actor. It keeps the actor's requests, a per-product
 * list of those requests sorted by priority, and one NetworkGraph for each building prefab that
 * carries a LogisticNetworkUser. Nothing is processed until OnLateWorldBecameReady has built the
 * graphs, copied the resolver and set isReady. After that, Update waits for the PathCache and,
 * every daysToUpdate game days, walks each product's requests in priority order. For each request
 * it gathers candidate senders and connected users, has the resolver turn them into actions, and
 * attaches the tickets built from those actions to the request.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class LogisticNetworkAgent : ActorComponent, ILogisticNetworkAgent, ILateWorldReadyListener
    {
        public static bool debugNetwork = false;
        
        /// <summary>
        /// Time between resolve passes, in game days; it is turned into seconds with
        /// TimeManager.secondsPerDay.
        /// </summary>
        public float daysToUpdate = 1;
    
        public List<NetworkGraph> graphs { get; private set; } = new List<NetworkGraph>();
        public GameObject requestsGameObject { get; private set; }

        public RequestResolver resolver;

        /// <summary>
        /// Master list of requests and the only one that is saved. _productRequestMapping is
        /// rebuilt from it whenever requests or their products change.
        /// </summary>
        [SavegameSerialized]
        private List<LogisticRequest> _requests = new List<LogisticRequest>();
        private Dictionary<ProductDefinition, List<LogisticRequest>> _productRequestMapping = new Dictionary<ProductDefinition, List<LogisticRequest>>();
        
        /// <summary>
        /// Keyed by building prefab, so all placed buildings of one type share one graph.
        /// </summary>
        private Dictionary<Building, NetworkGraph> _graphsByPrefab = new Dictionary<Building, NetworkGraph>();
        
        /// <summary>
        /// Scratch lists reused for each request during ResolveRequests. Their contents belong only
        /// to the request currently being resolved.
        /// </summary>
        private List<LogisticNetworkUser> _possibleSenders = new List<LogisticNetworkUser>();
        private List<LogisticNetworkUser> _connectedUsers = new List<LogisticNetworkUser>();
        private List<LogisticRequestAction> _actions = new List<LogisticRequestAction>();
        private List<LogisticNetworkEndpoint> _forbiddenEndpoints = new List<LogisticNetworkEndpoint>();
        
        private LogisticTicketFactory _ticketFactory = new LogisticTicketFactory();

        public bool ignoreRequests = false;

        public bool isReady { get; private set; } = false;
        private float _realtimeUpdateDelay;
        private PathCache _pathCache;
        /// <summary>
        /// Next priority number to hand out. Incrementing it makes each new request sort after all
        /// older ones.
        /// </summary>
        [SavegameSerialized]
        private int _nextRequestPriority = 0;

        private void Awake()
        {
            _pathCache = new PathCache(1.5f, 4.5f, null);
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // The first pass runs one full interval after the world becomes ready.
            _realtimeUpdateDelay = daysToUpdate * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
            isReady = true;
            
            InitializeGraphs();
            // Instantiate swaps the assigned resolver for a copy, so Initialize binds this agent's
            // path cache to its own instance.
            resolver = Instantiate(resolver);
            resolver.Initialize(_pathCache);
            
            if (isLoadedFromSavegame)
            {
                // Event subscriptions are not saved. Removing the handler before adding it keeps a
                // request from being hooked twice.
                foreach (LogisticRequest request in _requests)
                {
                    request.onProductChanged -= RequestProductChanged;
                    request.onProductChanged += RequestProductChanged;
                }
            }
            
            // The per-product mapping is not saved, so it is rebuilt here.
            UpdateProductRequests();
        }

        private void InitializeGraphs()
        {
            foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                // Only prefabs with a LogisticNetworkUser component get a graph.
                if (!building.GetComponent<LogisticNetworkUser>())
                    continue;

                NetworkGraph graph = new NetworkGraph();
                graph.Initialize(building, _pathCache, ignoreRequests);
                graphs.Add(graph);

                _graphsByPrefab[building] = graph;
            }
        }

        /// <summary>
        /// Users whose prefab has no graph are ignored, both here and on deregistration.
        /// </summary>
        public void RegisterUser(LogisticNetworkUser user)
        {
            if(TryGetGraphForUser(user, out NetworkGraph graph))
                graph.RegisterUser(user);
        }

        public void DeregisterUser(LogisticNetworkUser user)
        {
            if(TryGetGraphForUser(user, out NetworkGraph graph))
                graph.DeregisterUser(user);
        }

        public bool TryGetGraphForPrefab(Building prefab, out NetworkGraph graph)
        {
            return _graphsByPrefab.TryGetValue(prefab, out graph);
        }
        public bool TryGetGraphForUser(LogisticNetworkUser user, out NetworkGraph graph)
        {
            return TryGetGraphForPrefab(user.building.prefab, out graph);
        }
        
        /// <summary>
        /// Takes a pooled request, gives it the next priority number and allows it on every graph.
        /// </summary>
        public LogisticRequest AddRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount)
        {
            LogisticRequest request = LogisticRequestManager.instance.GetEntity();
            request.Initialize(endpoint, product, amount, _nextRequestPriority++);
            
            foreach (NetworkGraph graph in graphs)
            {
                request.AllowGraph(graph.prefab);
            }
            
            _requests.Add(request);
            request.onProductChanged += RequestProductChanged;
            
            UpdateProductRequests();
            return request;
        }

        /// <summary>
        /// The mapping is rebuilt before the request goes back to the pool.
        /// </summary>
        public void RemoveRequest(LogisticRequest request)
        {
            _requests.Remove(request);
            UpdateProductRequests();
            
            DestroyRequest(request);
        }
        
        private void DestroyRequest(LogisticRequest request)
        {
            request.onProductChanged -= RequestProductChanged;
            // Returning the request to the pool is skipped when no LogisticRequestManager instance
            // exists; the event is unhooked either way.
            if (LogisticRequestManager.instance != null)
                LogisticRequestManager.instance.ReturnEntity(request);
        }

        private void RequestProductChanged(LogisticRequest obj)
        {
            UpdateProductRequests();
        }

        /// <summary>
        /// Walks the list backwards so that requests with a null endpoint can be removed and pooled
        /// in place. Requests without a product stay in _requests but are left out of the mapping.
        /// </summary>
        private void UpdateProductRequests()
        {
            _productRequestMapping.Clear();
            for (int i = _requests.Count - 1; i >= 0 ; i--)
            {
                LogisticRequest request = _requests[i];
                if(request.endpoint is null)
                {
                    Debug.LogError("Found request with null endpoint!");
                    _requests.RemoveAt(i);
                    DestroyRequest(request);
                    continue;
                }
                if (request.product is null)
                    continue;
            
                _productRequestMapping.GetSafe(request.product).Add(request);
            }

            foreach (KeyValuePair<ProductDefinition, List<LogisticRequest>> pair in _productRequestMapping)
            {
                // Sorted by ascending priority: values 7, 3 and 9 become 3, 7, 9, so the lowest
                // number is served first.
                pair.Value.Sort((r1, r2) => r1.priority.CompareTo(r2.priority));
            }
        }

        /// <summary>
        /// Returns true when another active, not-yet-fulfilled request for the product could draw
        /// from this endpoint; that request must belong to the endpoint building's owner and sit at
        /// a different endpoint. A request is passed over when the endpoint's own active request
        /// for the product has a lower priority number.
        /// </summary>
        public bool IsEndpointServingAnyRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product)
        {
            // For the active player with requests turned off in the options, no endpoint counts as
            // serving.
            if (actor == Player.activeActor && !GameOptions.logisticRequestsEnabled)
                return false;
            
            if(!_productRequestMapping.TryGetValue(product, out List<LogisticRequest> requests))
                return false;
            
            foreach (LogisticRequest request in requests)
            {
                if (endpoint.building.buildingOwner != request.actor)
                    continue;
                
                if (request.endpoint == endpoint)
                    continue;

                if (request.fulfilledOrWillBeSoon || !request.active)
                    continue;
                
                LogisticRequest currentRequest = endpoint.GetRequest(product);
                if (currentRequest && currentRequest.priority < request.priority && currentRequest.active)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both overloads take a list from ListPool when none is given, and append to it without
        /// clearing it.
        /// </summary>
        public List<LogisticRequest> GetRequests(List<LogisticRequest> preAlloc = null)
        {
            ListPool<LogisticRequest>.GetIfNull(ref preAlloc);
            preAlloc.AddRange(_requests);
            return preAlloc;
        }

        public List<LogisticRequest> GetRequests(ProductDefinition product, List<LogisticRequest> preAlloc = null)
        {
            ListPool<LogisticRequest>.GetIfNull(ref preAlloc);
            if (_productRequestMapping.TryGetValue(product, out List<LogisticRequest> requests))
                preAlloc.AddRange(requests);
            return preAlloc;
        }
        
        public bool CanIncreaseRequestPriority(LogisticRequest request)
        {
            return TryGetRequestSuccessor(request, out _);
        }

        /// <summary>
        /// Swaps priority numbers with the successor and re-sorts: 5 and 8 become 8 and 5, so the
        /// request moves one place later in the order.
        /// </summary>
        public void IncreaseRequestPriority(LogisticRequest request)
        {
            LogisticRequest successor;
            if (!TryGetRequestSuccessor(request, out successor))
                return;

            int tmp = request.priority;
            request.priority = successor.priority;
            successor.priority = tmp;
            
            UpdateProductRequests();
        }

        public bool CanDecreaseRequestPriority(LogisticRequest request)
        {
            return TryGetRequestPredecessor(request, out _);
        }

        /// <summary>
        /// Swaps with the nearest lower number, which moves the request one place earlier in the
        /// sorted order.
        /// </summary>
        public void DecreaseRequestPriority(LogisticRequest request)
        {
            LogisticRequest predecessor;
            if (!TryGetRequestPredecessor(request, out predecessor))
                return;
            
            int tmp = request.priority;
            request.priority = predecessor.priority;
            predecessor.priority = tmp;
            
            UpdateProductRequests();
        }

        /// <summary>
        /// Finds the request for the same product with the smallest priority number above this one:
        /// with 2, 5 and 8, the successor of 5 is 8, and 8 has none. Throws
        /// InvalidOperationException when the product has no entry in the mapping.
        /// </summary>
        public bool TryGetRequestSuccessor(LogisticRequest request, out LogisticRequest successor)
        {
            successor = null;
            if (!_productRequestMapping.TryGetValue(request.product, out List<LogisticRequest> requests))
                throw new InvalidOperationException();

            foreach (LogisticRequest r in requests)
            {
                if (r.priority <= request.priority)
                    continue;

                if (successor == null || r.priority < successor.priority)
                    successor = r;
            }
            
            return successor != null;
        }

        /// <summary>
        /// Finds the largest priority number below this request's: with 2, 5 and 8, the predecessor
        /// of 5 is 2.
        /// </summary>
        public bool TryGetRequestPredecessor(LogisticRequest request, out LogisticRequest predecessor)
        {
            predecessor = null;
            if (!_productRequestMapping.TryGetValue(request.product, out List<LogisticRequest> requests))
                throw new InvalidOperationException();

            foreach (LogisticRequest r in requests)
            {
                if (r.priority >= request.priority)
                    continue;

                if (predecessor == null || r.priority > predecessor.priority)
                    predecessor = r;
            }
            
            return predecessor != null;
        }
        
        private void Update()
        {
            // Nothing runs before the world-ready setup, or for the active player while requests
            // are turned off.
            if (!isReady)
                return;

            if (actor == Player.activeActor && !GameOptions.logisticRequestsEnabled)
                return;

            // The path cache advances every frame, and the countdown only runs once the cache
            // reports that it is ready.
            _pathCache.UpdatePaths(true);
            if (!_pathCache.isReady)
                return;

            // Time.deltaTime is scaled frame time. With daysToUpdate at 1 and 60 seconds per day,
            // a pass runs every 60 seconds, and the delay is reset rather than carried over.
            _realtimeUpdateDelay -= Time.deltaTime;
            if (_realtimeUpdateDelay > 0)
                return;
            _realtimeUpdateDelay = daysToUpdate * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
            
            
            ResolveRequests();
        }


        private void ResolveRequests()
        {
            // Products are handled one by one, and each product starts with an empty forbidden
            // list.
            foreach (KeyValuePair<ProductDefinition, List<LogisticRequest>> pair in _productRequestMapping)
            {
                _forbiddenEndpoints.Clear();
                
                foreach (LogisticRequest request in pair.Value)
                {
                    if (!request.active)
                        continue;
                    
                    // The endpoint of every active request, including this one and those already
                    // fulfilled, is added to the forbidden list. That list goes to the resolver
                    // for this request and every later request of the same product.
                    _forbiddenEndpoints.Add(request.endpoint);
                    
                    if (request.fulfilledOrWillBeSoon)
                        continue;

                    _possibleSenders.Clear();
                    _connectedUsers.Clear();
                    _actions.Clear();

                    // Senders and connected users are collected from every graph the request
                    // allows. A connected user is kept only for the graph that matches its prefab.
                    foreach (Building graphPrefab in request.possibleGraphs)
                    {
                        _graphsByPrefab[graphPrefab].GetSenders(request.endpoint, request.product, _possibleSenders);
                        
                        foreach (LogisticNetworkUser connectedUser in request.endpoint.connectedUsers)
                        {
                            if (connectedUser.building.prefab != graphPrefab)
                                continue;
                            
                            _connectedUsers.Add(connectedUser);
                        }
                    }
                    
                    ResolveRequest(request, _forbiddenEndpoints);
                    
                    // Stop here, only the most prior request will be resolved
                    if (!request.fulfilledOrWillBeSoon)
                        break;
                }
            }
        }

        /// <summary>
        /// The resolver writes its actions into _actions. Each ticket the factory builds from them
        /// is started and recorded on the request.
        /// </summary>
        private void ResolveRequest(LogisticRequest request, List<LogisticNetworkEndpoint> forbiddenEndpoints)
        {
            resolver.ResolveRequest(
                request, _connectedUsers, _possibleSenders, forbiddenEndpoints, _actions);
            
            foreach (LogisticActionTicketHandle ticket in _ticketFactory
                .CreateAndStartTickets(_actions, null))
            {
                request.AddTicket(ticket);
            }
        }
    
        private void OnDrawGizmos()
        {
            foreach (NetworkGraph graph in graphs)
            {
                graph.OnDrawGizmos();
            }
        }
    }
}

/*
 * Queues transport requests for its building, turns each into a vehicle dispatch ticket on the
 * dispatcher whose fleet runs on the request's network, and tracks it until the ticket is handled
 * or the request is cancelled. A request enters through EnqueueRequest and waits in the queue
 * until CustomLateUpdate dispatches it. It then moves to the being-handled list and is mapped both
 * ways to its ticket, and CleanUp undoes each of these structures and returns the handle to its
 * pool. Dispatcher and ticket events drive completion, payment and cleanup, while a PathCache,
 * refreshed one path per late update, supplies the routes. Savegame hooks flatten the maps into
 * lists and GUIDs and rebuild them after load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class BuildingTransportManager : BuildingBehaviour, ICustomLateUpdatable
    {
        /// <summary>
        /// Read only through shouldRecalcPaths; see there for how each value behaves.
        /// </summary>
        public enum PathRecalHandling
        {
            NEVER_RECALC,
            RECALC,
            RECALC_ONLY_IF_PLAYER_OWNED
        }

        /// <summary>
        /// Explicit interface members forward to the inherited Unity properties of this component.
        /// </summary>
        GameObject ICustomLateUpdatable.gameObject
        {
            get { return base.gameObject; }
        }

        bool ICustomLateUpdatable.isActiveAndEnabled
        {
            get { return base.isActiveAndEnabled; }
        }

        /// <summary>
        /// Raised when a queued request fails validation, when its ticket is handled (with the
        /// ticket's final state), when the ticket reports its deliveries done, and when a vehicle
        /// dispatch was paid an amount above zero.
        /// </summary>
        public event Action<BuildingTransportManager, TransportRequestHandle> requestValidationFailed;
        public event Action<BuildingTransportManager, TransportRequestHandle, VehicleDispatchTicketState> requestHandled;
        public event Action<BuildingTransportManager, TransportRequestHandle> deliveriesCompleted;
        public event Action<BuildingTransportManager, TransportRequestHandle, Vehicle, float> paidForDispatch;

        private const string INVALID_TICKET_TO_REQUEST_MAPPING_ERROR = "Invalid Dispatch Ticket to Transport Request mapping.";

        public PathRecalHandling pathRecalc = PathRecalHandling.RECALC_ONLY_IF_PLAYER_OWNED;

        /// <summary>
        /// Requests waiting for dispatch, oldest first; the queue is emptied on every unpaused late
        /// update.
        /// </summary>
        [SavegameSerialized]
        private List<TransportRequestHandle> _requestQueue;
        /// <summary>
        /// Requests taken off the queue and passed to DispatchVehicles; CleanUp removes them when
        /// their ticket is valid.
        /// </summary>
        [SavegameSerialized]
        private List<TransportRequestHandle> _requestsBeingHandled;
        /// <summary>
        /// Two-way link between a dispatched request and its ticket; both dictionaries are written
        /// together in DispatchVehicles and cleared together in CleanUp.
        /// </summary>
        private Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle> _requestToTicket;
        private Dictionary<VehicleDispatchTicketHandle, TransportRequestHandle> _ticketToRequest;
        /// <summary>
        /// Every live request, queued or dispatched, grouped by destination building; the lists
        /// come from ListPool and go back to it once empty.
        /// </summary>
        private Dictionary<Building, List<TransportRequestHandle>> _destinationToRequestList;
        private PathCache _pathCache;
        /// <summary>
        /// Snapshot of the cache's paths that CustomLateUpdate walks, with _updatePathIndex as the
        /// cursor.
        /// </summary>
        private readonly List<CachedPath> _cachedPathsToUpdate = new List<CachedPath>();
		private Dictionary<NetworkManager, VehicleDispatcher> _networkToDispatcher;
        private int _updatePathIndex;
        /// <summary>
        /// One cached delegate instance, so the handler subscribed to a ticket can later be removed
        /// with -=.
        /// </summary>
        private Action<VehicleDispatchTicketHandle> _onTicketDeliveriesCompletedDelegate;
        /// <summary>
        /// Filled by OnSavegameSerialize and read by AfterSavegameLoad; this list and the requests
        /// list pair up by index.
        /// </summary>
        [SavegameSerialized]
        private List<VehicleDispatchTicketHandle> _savegameDispatchTickets = new List<VehicleDispatchTicketHandle>();
        [SavegameSerialized]
        private List<TransportRequestHandle> _savegameTransportRequests = new List<TransportRequestHandle>();
        /// <summary>
        /// Maps each request to the GUID of its destination building; set to null once
        /// AfterSavegameLoad has rebuilt the destination lists.
        /// </summary>
        [SavegameSerialized]
        private Dictionary<TransportRequestHandle, Guid> _savegameDestinationToRequest;


        /// <summary>
        /// True for RECALC, and for any other setting whenever the building's owner is
        /// Player.activeActor; for example, RECALC_ONLY_IF_PLAYER_OWNED on a building owned by
        /// another actor gives false.
        /// </summary>
        private bool shouldRecalcPaths
        {
            get { return pathRecalc == PathRecalHandling.RECALC || building.GetOwner() == Player.activeActor; }
        }

        public TransportRequestHandle EnqueueRequest(TransportRequestType type,
                                                     BuildingLogistics origin,
                                                     BuildingLogistics destination,
                                                     NetworkManager network,
                                                     ProductDefinition product,
                                                     int productAmount,
                                                     ITransportRequestValidatorBehaviour validator = null,
                                                     ITransportRequestPaymentHandlerBehaviour paymentHandler = null)
        {
            // Takes a pooled handle and fills every field before queuing it; the handle goes back
            // to the pool in CleanUp.
            TransportRequestHandle handle = ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle();
            handle.status = TransportRequestStatus.NEW;
            handle.type = type;
            handle.origin = origin;
            handle.destination = destination;
            handle.network = network;
            handle.product = product;
            handle.productAmount = productAmount;
            handle.validator = validator;
            handle.paymentHandler = paymentHandler;
            EnqueueRequest(handle);

            return handle;
        }

        /// <summary>
        /// Registers the request in the queue and in its destination's list, and adds its route to
        /// the path cache ahead of dispatch; it is dispatched on the next unpaused
        /// CustomLateUpdate.
        /// </summary>
        public void EnqueueRequest(TransportRequestHandle request)
        {
            _requestQueue.Add(request);
            List<TransportRequestHandle> requestList;
            if (!_destinationToRequestList.TryGetValue(request.destination.building, out requestList))
            {
                requestList = ListPool<TransportRequestHandle>.Get();
                _destinationToRequestList[request.destination.building] = requestList;
            }
            requestList.Add(request);
            _pathCache.AddPath(request);
        }

        /// <summary>
        /// Returns null when no live request targets the building; otherwise it returns the live
        /// pooled list, which CleanUp may later return to the pool.
        /// </summary>
        public List<TransportRequestHandle> GetRequestListForDestination(Building destinationBuilding)
        {
            List<TransportRequestHandle> requestList = null;
            _destinationToRequestList.TryGetValue(destinationBuilding, out requestList);
            return requestList;
        }

        /// <summary>
        /// A request counts while it is queued or once it is mapped to a ticket.
        /// </summary>
        public bool HasRequest(TransportRequestHandle request)
        {
            VehicleDispatchTicketHandle ticketHandle = VehicleDispatchTicketHandle.INVALID;
            return _requestQueue.Contains(request) || _requestToTicket.TryGetValue(request, out ticketHandle);
        }

        public void CancelRequest(TransportRequestHandle request)
        {
            VehicleDispatchTicketHandle ticketHandle = VehicleDispatchTicketHandle.INVALID;
            // A queued request has no ticket, so the short-circuit leaves ticketHandle INVALID and
            // CleanUp skips the ticket steps; a request that is neither queued nor mapped is only
            // logged.
            if (!_requestQueue.Remove(request) && (!_requestToTicket.TryGetValue(request, out ticketHandle)))
            {
                Debug.LogError("Invalid Transport Request to Dispatch Ticket mapping.");
                return;
            }

            // Marks the request failed before CleanUp returns its handle to the pool.
            request.Fail();
            CleanUp(request, ticketHandle);
        }

        public VehicleDispatchTicketHandle GetDispatchTicketHandleForRequest(TransportRequestHandle request)
        {
            VehicleDispatchTicketHandle ticket = VehicleDispatchTicketHandle.INVALID;
            _requestToTicket.TryGetValue(request, out ticket);
            return ticket;
        }

        public void CancelRequestsWithDestination(Building building)
        {
            List<TransportRequestHandle> requestList;
            if (!_destinationToRequestList.TryGetValue(building, out requestList))
            {
                return;
            }

            // Runs backwards because each CancelRequest removes its entry from this same list.
            for (int i = requestList.Count - 1; i >= 0; --i)
            {
                CancelRequest(requestList[i]);
            }
        }

        public void CancelAllRequests()
        {
            // Both loops run backwards because CancelRequest removes the request from the list
            // being walked; queued requests are cancelled first.
            for (int i = _requestQueue.Count - 1; i >= 0; --i)
            {
                CancelRequest(_requestQueue[i]);
            }
            
            for (int i = _requestsBeingHandled.Count - 1; i >= 0; --i)
            {
                CancelRequest(_requestsBeingHandled[i]);
            }
        }

        /// <summary>
        /// False while no ticket exists, as for a still-queued request; otherwise true once the
        /// ticket has left NEW.
        /// </summary>
        public bool DidRequestHandlingStart(TransportRequestHandle request)
        {
            VehicleDispatchTicketHandle dispatchTicketHandle;
            if (!_requestToTicket.TryGetValue(request, out dispatchTicketHandle))
            {
                return false;
            }

            return dispatchTicketHandle.state != VehicleDispatchTicketState.NEW;
        }

        public bool AddPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.AddPath(logistics, destination, network);
        }

        public void RemovePath(BuildingLogistics destination, NetworkManager network)
        {
            _pathCache.RemovePath(logistics, destination, network);
        }

        public bool HasPath(TransportRequestHandle request)
        {
            return _pathCache.HasPath(request);
        }

        /// <summary>
        /// Both directions must be usable: the trip out from this building and the trip back.
        /// </summary>
        public bool HasPath(BuildingLogistics destination, NetworkManager network)
        {
            return HasPathTo(destination, network) && HasPathFrom(destination, network);
        }

        public bool HasPathTo(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPath(logistics, destination, network);
        }

        public bool HasPathFrom(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPath(destination, logistics, network);
        }

        public bool ContainsPathTo(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.Contains(logistics, destination, network);
        }

        public bool HasPathOrIsFindingPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPathOrIsFindingPath(logistics, destination, network);
        }

        public bool HasPathToOrIsFindingPathTo(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPathToOrIsFindingPathTo(logistics, destination, network);
        }

        /// <summary>
        /// Swaps the arguments, so it asks about the route from destination to this building.
        /// </summary>
        public bool HasPathFromOrIsFindingPathFrom(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPathToOrIsFindingPathTo(destination, logistics, network);
        }

        public bool TryGetPath(BuildingLogistics destination, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(logistics, destination, network, out path);
        }

        public bool TryGetPathFrom(BuildingLogistics origin, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(origin, logistics, network, out path);
        }

        public bool TryGetDispatcherForNetwork(NetworkManager network, out VehicleDispatcher dispatcher)
        {
            return _networkToDispatcher.TryGetValue(network, out dispatcher);
        }

        /// <summary>
        /// Returns 0 when no dispatcher serves the network.
        /// </summary>
        public int GetVehicleCapacityForNetwork(NetworkManager network, ProductDefinition product)
        {
            VehicleDispatcher dispatcher;
            if (!TryGetDispatcherForNetwork(network, out dispatcher))
            {
                return 0;
            }

            return dispatcher.fleet.GetVehicleCapacity(product);
        }

        /// <summary>
        /// Builds one request-to-ticket dictionary from _requestToTicket, then adds in reverse any
        /// pair found only in _ticketToRequest, so each request appears once.
        /// </summary>
        public void OnSavegameSerialize()
        {
            var guidMapper = GuidMapper.instance;

            var ticketsToRequests = new Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle>();
            ticketsToRequests.AddRange(_requestToTicket);

            foreach (var kvp in _ticketToRequest)
            {
                if (!ticketsToRequests.ContainsKey(kvp.Value))
                    ticketsToRequests.Add(kvp.Value, kvp.Key);
            }

            // Keys and Values of one dictionary enumerate in the same order, so element i of both
            // lists forms a pair.
            _savegameDispatchTickets = ticketsToRequests.Values.ToList();
            _savegameTransportRequests = ticketsToRequests.Keys.ToList();
            // Flattens the destination lists into request-to-GUID pairs; ToDictionary throws if
            // one request is listed under two destinations.
            _savegameDestinationToRequest = 
                _destinationToRequestList
                .SelectMany(x => x.Value.Select(y => new KeyValuePair<TransportRequestHandle, Guid>(y, guidMapper.GetGUIDForObject(x.Key))))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Restores the maps from the lists filled by OnSavegameSerialize; _requestQueue and
        /// _requestsBeingHandled are serialized directly and are not rebuilt here.
        /// </summary>
        public void AfterSavegameLoad()
        {
            var guidMapper = GuidMapper.instance;

            if (_savegameDispatchTickets.Count != _savegameTransportRequests.Count)
            {
                Debug.LogError($"Error loading tickes and requests in {this}");
            }

            // With mismatched counts, only the first min(count) pairs are restored; for example, 3
            // tickets and 2 requests restore 2 pairs.
            var requestMappingCount = Mathf.Min(_savegameDispatchTickets.Count, _savegameTransportRequests.Count);
            for (int i = 0; i < requestMappingCount; i++)
            {
                _ticketToRequest.Add(_savegameDispatchTickets[i], _savegameTransportRequests[i]);
                _requestToTicket.Add(_savegameTransportRequests[i], _savegameDispatchTickets[i]);
            }

            // Entries whose GUID resolves to no building, or whose handle is invalid, are logged
            // and skipped.
            foreach (var kvp in _savegameDestinationToRequest)
            {
                var building = guidMapper.GetObjectByGuid<Building>(kvp.Value);
                if (!building)
                {
                    Debug.LogError($"{nameof(_savegameDestinationToRequest)} had null key.");
                    continue;
                }

                if (!kvp.Key.IsValidHandle)
                {
                    Debug.LogError($"{nameof(_savegameDestinationToRequest)} had null value.");
                    continue;
                }

                _destinationToRequestList.GetSafe(building).Add(kvp.Key);
            }
            _savegameDestinationToRequest = null;

            // Only tickets that still have deliveries get the completion handler back, matching
            // the hasDeliveries check in CleanUp.
            foreach (var ticket in _ticketToRequest.Keys)
            {
                if (ticket.hasDeliveries)
                {
                    ticket.deliveriesCompleted += _onTicketDeliveriesCompletedDelegate;
                }
            }
        }

        /// <summary>
        /// Creates every collection and binds the dispatchers and building events; registration for
        /// late updates happens in OnEnable.
        /// </summary>
        private void Awake()
        {
            _requestQueue = new List<TransportRequestHandle>();
            _requestsBeingHandled = new List<TransportRequestHandle>();
            _requestToTicket = new Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle>();
            _ticketToRequest = new Dictionary<VehicleDispatchTicketHandle, TransportRequestHandle>();
            _destinationToRequestList = new Dictionary<Building, List<TransportRequestHandle>>();
            _pathCache = new PathCache(1.5f, 4.5f);
            _onTicketDeliveriesCompletedDelegate = OnTicketDeliveriesCompleted;

            _networkToDispatcher = new Dictionary<NetworkManager, VehicleDispatcher>();
            // Each VehicleDispatcher on the GameObject is keyed by its fleet prefab's network; two
            // dispatchers on the same network leave only the last one in the map, though both stay
            // subscribed.
            foreach (var dispatcher in GetComponents<VehicleDispatcher>())
            {
                var network = dispatcher.fleet.vehiclePrefab.networkManager;
                _networkToDispatcher[network] = dispatcher;
                dispatcher.ticketHandled += OnTicketHandled;
                dispatcher.vehicleDispatched += OnVehicleDispatched;
            }


            // Demolishing this building cancels all its requests; destroying any building cancels
            // the requests sent to it.
            building.onDemolish += OnDemolish;
            ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;
        }

        private void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        private void OnDestroy()
        {
            // Unity's null check on the manager guards the unsubscription during teardown.
            if (ManagerBehaviour<BuildingManager>.instance)
            {
                ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed -= OnBuildingDestroyed;
            }
            building.onDemolish -= OnDemolish;

            // Skips dispatchers that Unity reports as destroyed.
            foreach (var kvp in _networkToDispatcher)
            {
                var dispatcher = kvp.Value;
                if (!dispatcher)
                {
                    continue;
                }

                dispatcher.vehicleDispatched -= OnVehicleDispatched;
                dispatcher.ticketHandled -= OnTicketHandled;
            }
        }
        
        private void OnDemolish(Building building, IActor demolisher, IActor owner)
        {
            CancelAllRequests();
        }

        private void OnDrawGizmosSelected()
        {
            _pathCache?.DrawGizmos();
        }

        /// <summary>
        /// Each call updates one cached path, and once the snapshot is used up, the call refills it
        /// from the path cache instead. With 3 paths, calls 1 to 3 update paths 0 to 2, call 4
        /// refills the snapshot, and call 5 updates path 0 again.
        /// </summary>
        public void CustomLateUpdate()
        {
            if (_updatePathIndex < _cachedPathsToUpdate.Count)
            {
                _pathCache.UpdateCachedPath(_cachedPathsToUpdate[_updatePathIndex++], shouldRecalcPaths);
            }
            else
            {
                _updatePathIndex = 0;
                _cachedPathsToUpdate.Clear();
                _pathCache.GetPaths(_cachedPathsToUpdate);
            }            

            // Queued requests are dispatched only while the game is not paused; path updates go on
            // while paused.
            if (!ManagerBehaviour<SpeedControls>.instance.isPaused)
            {
                DispatchAllRequests();
            }
        }

        private void DispatchAllRequests()
        {
            // DispatchNextRequest removes the head on every call, so this loop drains the whole
            // queue in one frame.
            while (_requestQueue.Count > 0)
            {
                DispatchNextRequest();
            }
        }

        private bool DispatchNextRequest()
        {
            var request = _requestQueue[0];
            _requestQueue.RemoveAt(0);

            // A request that fails validation never reaches a dispatcher; it is cleaned up with an
            // INVALID ticket, which skips the being-handled list and the ticket maps.
            if (!request.Validate())
            {
                request.Fail();
                requestValidationFailed?.Invoke(this, request);
                CleanUp(request, VehicleDispatchTicketHandle.INVALID);
                return false;
            }
            request.status = TransportRequestStatus.STARTED;

            DispatchVehicles(request);
            
            return true;
        }

        private void DispatchVehicles(TransportRequestHandle request)
        {
            _requestsBeingHandled.Add(request);

            List<int> originToDestinationPath;
            // Fetches both legs from the cache; the outbound leg also gives the request's
            // distance.
            _pathCache.TryGetPath(request.origin, request.destination, request.network, out originToDestinationPath);
            List<int> destinationToOriginPath;
            _pathCache.TryGetPath(request.destination, request.origin, request.network, out destinationToOriginPath);

            request.distance = request.network.CalculateDistance(originToDestinationPath);

            VehicleDispatcher dispatcher;
            // The dispatcher is chosen by the request's network, as mapped in Awake.
            if (!TryGetDispatcherForNetwork(request.network, out dispatcher))
            {
                Debug.LogError($"No dispatcher for network '{request.network.networkName}'.");
                return;
            }

            VehicleDispatchTicketHandle dispatchTicket;
            // Both operations pass request.destination as the target; the type decides only
            // whether the dispatcher delivers to it or picks up from it.
            switch (request.type)
            {
                case TransportRequestType.DELIVER_TO:
                    dispatcher.DeliverTo(request.product, request.productAmount, request.destination, originToDestinationPath, destinationToOriginPath, out dispatchTicket);
                    break;
                case TransportRequestType.PICKUP_FROM:
                    dispatcher.PickUpFrom(request.product, request.productAmount, request.destination, originToDestinationPath, destinationToOriginPath, out dispatchTicket);
                    break;
                default:
                    Debug.LogError($"Invalid {nameof(TransportRequestType)} '{request.type}'.");
                    return;
            }

            // Links request and ticket both ways and subscribes to delivery completion;
            // OnTicketHandled, OnVehicleDispatched and CleanUp look requests up through these
            // maps.
            _requestToTicket[request] = dispatchTicket;
            _ticketToRequest[dispatchTicket] = request;
            dispatchTicket.deliveriesCompleted += _onTicketDeliveriesCompletedDelegate;
        }

        private void OnTicketDeliveriesCompleted(VehicleDispatchTicketHandle ticket)
        {
            // Unsubscribes first so the handler runs once per ticket; the mapping stays until the
            // ticket is handled.
            ticket.deliveriesCompleted -= _onTicketDeliveriesCompletedDelegate;

            if (!_ticketToRequest.TryGetValue(ticket, out TransportRequestHandle request))
            {
                Debug.LogError(INVALID_TICKET_TO_REQUEST_MAPPING_ERROR);
                return;
            }

            deliveriesCompleted?.Invoke(this, request);
            request.NotifyDeliveriesCompleted();
        }

        /// <summary>
        /// Removes a request from every structure of this manager, cancels its ticket if still
        /// pending, and returns the request handle to its pool.
        /// </summary>
        private void CleanUp(TransportRequestHandle request, VehicleDispatchTicketHandle ticket)
        {
            // With both handles invalid there is nothing to release; any map entry still found is
            // removed and logged.
            if (!request.IsValidHandle && !ticket.IsValidHandle)
            {
                if (_requestToTicket.Remove(request) || _ticketToRequest.Remove(ticket))
                {
                    Debug.LogError($"Removing invalid requests / tickets\n{request}\n{ticket}");
                }
                return;
            }

            // INVALID marks a handle that has already been released back to the pool.
            if (request.status == TransportRequestStatus.INVALID)
            {
                UnityEngine.Debug.LogError("Attempted to clean up invalid request! Probably the request was already cleaned up.");
                return;
            }

            // Every live request sits in its destination's list; if it is not found there, cleanup
            // stops before touching tickets or the pool.
            var destination = request.destination.building;
            List<TransportRequestHandle> requestList;
            if (!_destinationToRequestList.TryGetValue(destination, out requestList) || !requestList.Remove(request))
            {
                Debug.LogError($"Invalid Building to Transport Request list mapping.\n{ticket}\n{request}");
                return;
            }

            // An empty list is dropped and returned to ListPool, so GetRequestListForDestination
            // then yields null for that building.
            if (requestList.Count == 0)
            {
                _destinationToRequestList.Remove(destination);
                ListPool<TransportRequestHandle>.Return(requestList);
            }
            
            // A valid ticket means the request was dispatched, so it must be in
            // _requestsBeingHandled.
            if (ticket.IsValidHandle && !_requestsBeingHandled.Remove(request))
            {
                Debug.LogError("Transport Request not found in 'being handled' list.");
                return;
            }

            if (ticket.IsValidHandle)
            {
                _requestToTicket.Remove(request);
                _ticketToRequest.Remove(ticket);

                if (ticket.hasDeliveries)
                {
                    ticket.deliveriesCompleted -= _onTicketDeliveriesCompletedDelegate;
                }

                // Only pending tickets are cancelled; tickets in any other state are left as they
                // are.
                if (ticket.state == VehicleDispatchTicketState.NEW || ticket.state == VehicleDispatchTicketState.DOING)
                {
                    ticket.Cancel();
                }
            }

            // Done last, after every field of the request has been read.
            ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance?.ReturnEntity(request);
        }

        /// <summary>
        /// Called by every mapped dispatcher. A ticket that is not found here is ignored and is
        /// logged only when its state is DONE. CleanUp unmaps a ticket before cancelling it, so if
        /// a cancelled ticket reports back, it falls into this ignored case.
        /// </summary>
        private void OnTicketHandled(VehicleDispatcher sender, VehicleDispatchTicketHandle ticket)
        {
            var request = TransportRequestHandle.INVALID;
            if (!_ticketToRequest.TryGetValue(ticket, out request))
            {
                if (ticket.state == VehicleDispatchTicketState.DONE)
                {
                    Debug.LogError(INVALID_TICKET_TO_REQUEST_MAPPING_ERROR);
                }
                return;
            }

            // Completes the request and raises requestHandled before CleanUp returns the handle to
            // the pool.
            request.Complete();
            requestHandled?.Invoke(this, request, ticket.state);

            CleanUp(request, ticket);
        }

        /// <summary>
        /// Cancels requests bound for the destroyed building, then drops cached paths from this
        /// building to it on every network; the return direction is not removed here.
        /// </summary>
        private void OnBuildingDestroyed(Building building)
        {
            CancelRequestsWithDestination(building);

            if (!building.logistics)
            {
                return;
            }

            foreach (var network in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                _pathCache.RemovePath(logistics, building.logistics, network);
            }
        }

        /// <summary>
        /// The request decides the amount through PayVehicleDispatch; paidForDispatch fires only
        /// for amounts above zero.
        /// </summary>
        private void OnVehicleDispatched(VehicleDispatcher sender, VehicleDispatchTicketHandle ticket, Vehicle vehicle)
        {
            var request = TransportRequestHandle.INVALID;
            if (!_ticketToRequest.TryGetValue(ticket, out request))
            {
                Debug.LogError("No request associated with vehicle dispatch.");
                return;
            }

            var paidAmount = request.PayVehicleDispatch(vehicle);
            if (paidAmount > 0f)
            {
                paidForDispatch?.Invoke(this, request, vehicle, paidAmount);
            }
        }
    }
}

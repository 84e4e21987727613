/*
 * Queues building requests for an actor and runs them one at a time through the actor's
 * ActorPlacementFinder. Update polls the finder each frame. When a result is ready, the building
 * is created, its paths are placed and success is reported. When the finder is stopped, the
 * current request is reported as failed unless it just succeeded, then cleared, and the next
 * request starts. Each outcome goes to the request's own callback first and then to
 * requestHandled. ForceRequests runs the same Update loop synchronously until nothing is pending
 * or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

namespace ProjectAutomata {
    public class ActorBuildingQueue : ActorComponent, ISettlementResetAndSpawnListener {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;
        public bool isHandlingAnyRequest => _currentRequestNullable.HasValue;

        /// <summary>
        /// Counts queued requests plus the one in progress: two queued while one is being handled
        /// gives 3.
        /// </summary>
        public int pendingRequestCount => _requests.Count + (isHandlingAnyRequest ? 1 : 0);

        private List<BuildingRequest> _requests = new List<BuildingRequest>();

        private List<IPlacementFinderDecorator> _decorators = new List<IPlacementFinderDecorator>();

        private BuildingRequest? _currentRequestNullable;

        /// <summary>
        /// Gives a default BuildingRequest when nothing is being handled, so readers need no null
        /// check on the nullable.
        /// </summary>
        private BuildingRequest currentRequest => _currentRequestNullable ?? default(BuildingRequest);

        private ActorPlacementFinder _placementFinder;

        /// <summary>
        /// Set when HandleSearchResult builds successfully, so the following STOPPED state does not
        /// also report a failure for the same request.
        /// </summary>
        private bool _lastRequestSucceeded;

        public event BuildingQueueRequestHandledDelegate requestHandled;

        public bool TryFindPlacement(Building prefab, PlacementContext context, SettlementTier tier, List<IPlacementFinderDecorator> decorators, out Placement placement) {
            return _placementFinder.TryFindPlacement(prefab, context, tier, decorators, out placement);
        }

        public bool TryFindPlacement(Building prefab, PlacementContext context, SettlementTier tier, out Placement placement) {
            return _placementFinder.TryFindPlacement(prefab, context, tier, out placement);
        }

        public void RequestBuilding(Building prefab, PlacementContext context, SettlementTier tier, BuildingQueueRequestHandledDelegate callback = null) {
            // Requests are appended and taken from the front, first in, first out, by
            // HandleNextRequest.
            _requests.Add(new BuildingRequest(prefab, context, tier, callback));
        }

        public void RequestBuilding(Building prefab, PlacementContext context, BuildingQueueRequestHandledDelegate callback = null) {
            _requests.Add(new BuildingRequest(prefab, context, null, callback));
        }

        public bool HasRequestForBuilding(Building prefab) {
            if (currentRequest.prefab == prefab) return true;
            foreach (BuildingRequest request in _requests) {
                if (request.prefab == prefab) return true;
            }

            return false;
        }

        public void HandleNextRequest() {
            // Does nothing while the finder is mid-search, so only one search runs at a time.
            if (_requests.Count == 0 || _placementFinder.state == PlacementFinderState.SEARCHING) {
                return;
            }

            _lastRequestSucceeded = false;
            _currentRequestNullable = _requests[0];
            _requests.RemoveAt(0);

            // If validation fails, no search starts. The request stays current with
            // _lastRequestSucceeded false, and Update reports it as failed once it sees the finder
            // STOPPED.
            if (ValidateRequest(currentRequest)) {
                _placementFinder.FindPlacement(currentRequest.prefab, currentRequest.context, currentRequest.tier, _decorators);
            }
        }

        public void ForceRequests(TimeSpan timeout) {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Calls Update directly, so each pass advances the finder as one frame would. A zero
            // timeout removes the limit; with 5 seconds, the loop logs and stops after 5 seconds
            // even if requests remain.
            while (pendingRequestCount > 0) {
                if (timeout > TimeSpan.Zero && stopwatch.Elapsed >= timeout) {
                    UnityEngine.Debug.LogError("Timeout!");
                    break;
                }

                Update();
            }

            stopwatch.Stop();
        }

        public void ForceRequests() {
            ForceRequests(TimeSpan.Zero);
        }

        public void CancelRequestsForBuilding(Building prefab) {
            // Walks backwards so that RemoveAt does not shift entries not yet visited. The request
            // currently being handled is not cancelled.
            for (int i = _requests.Count - 1; i >= 0; i--) {
                if (_requests[i].prefab == prefab) {
                    _requests.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Override point: returning false skips the placement search for that request.
        /// </summary>
        protected virtual bool ValidateRequest(BuildingRequest request) {
            return true;
        }

        protected void OnRequestSucceeded(BuildingRequest request, Building building, Placement placement) {
            BuildingQueueRequestHandledDelegateArgs args = BuildingQueueRequestHandledDelegateArgs.Success(request.prefab, building, placement.tile, placement.rotation, placement.paths, request.context, request.tier);
            // The request's own callback runs before the shared requestHandled event.
            request.InvokeCallback(args);
            requestHandled?.Invoke(args);
        }

        protected void OnRequestFailed(BuildingRequest request) {
            BuildingQueueRequestHandledDelegateArgs args = BuildingQueueRequestHandledDelegateArgs.Failure(request.prefab, request.context, request.tier);;
            request.InvokeCallback(args);
            requestHandled?.Invoke(args);
        }

        private void Update() {
            if (!_placementFinder.initialized) {
                return;
            }

            if (_placementFinder.HasResult()) {
                HandleSearchResult();
                return;
            }

            if (_placementFinder.state == PlacementFinderState.STOPPED) {
                // Previous search result was null and we've reset the finder, so let's try again next frame
                if (isHandlingAnyRequest) {
                    // A request that succeeded was already reported by HandleSearchResult; only
                    // unsuccessful requests are reported here.
                    if (!_lastRequestSucceeded) {
                        OnRequestFailed(currentRequest);
                    }

                    _currentRequestNullable = null;
                }

                HandleNextRequest();
            }
        }

        private void HandleSearchResult() {
            BuildingRequest request = currentRequest;
            // If no result matches the current request, the request stays current and the check
            // repeats on the next frame.
            if (!_placementFinder.TryGetResult(request.prefab, request.context, request.tier, out Placement placement)) {
                return;
            }

            //This is just a cleanup, so we can schedule additional searches through the delegates
            _placementFinder.Stop();

            Building hub = request.context.hub;
            // ReferenceEquals rules out requests that have no hub at all. Unity's bool test then
            // catches a hub that was destroyed after the request was queued.
            if (!ReferenceEquals(hub, null) && !hub) {
                //If the context has a hub, and the hub has been destroyed, cancel building this building
                OnRequestFailed(request);
                _currentRequestNullable = null;
                return;
            }

            // We found a valid placement, let's build around it
            Tile.GetCoordinates(placement.tile, out int tileX, out int tileY);
            // Receivers on the prefab are told before the instance exists, with the owner, tile
            // coordinates and rotation.
            Utils.Invoke<Building, IBuildingWillBeBuiltCallbackReceiver>(request.prefab, (receiver, buildingInstance) => receiver.OnWillBeBuilt(request.context.owner, buildingInstance, tileX, tileY, placement.rotation));
            Building building = Building.Create(request.prefab, tileX, tileY, placement.rotation, request.context.owner, hub?.gameObject);

            ConnectivityNetwork actualNetwork = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(network.networkName);
            
            // We must place the paths before OnBuilt events
            foreach(Path path in placement.paths) {
                actualNetwork.realityLayer.PlacePath(path.tiles, request.context.owner);
            }

            Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (receiver, buildingInstance) => receiver.OnBuilt(buildingInstance));

            OnRequestSucceeded(request, building, placement);
            // The placement is disposed only after the callbacks have read its tile, rotation and
            // paths.
            _placementFinder.Dispose(placement);
            // The request itself is cleared on the next Update that finds the finder STOPPED.
            _lastRequestSucceeded = true;
        }

        public override void OnActorAwake(IActor actor) {
            base.OnActorAwake(actor);
            // This works because Actor maps all components before calling OnActorAwake. The
            // decorators gathered here are passed to every search that HandleNextRequest starts.
            _placementFinder = this.actor.Get<ActorPlacementFinder>();
            GetComponentsInChildren<IPlacementFinderDecorator>(_decorators);
        }

        public bool CanResetAndSpawn(out string error) {
            // Refuses a reset while anything is queued or in progress.
            if (isHandlingAnyRequest || pendingRequestCount > 0) {
                error = "There are active requests";
                return false;
            }

            error = null;
            return true;
        }

        public void ResetAndSpawn(int population) {}

        /// <summary>
        /// Stored by value, both in the queue list and in the nullable current slot.
        /// </summary>
        protected struct BuildingRequest {
            public Building prefab;
            
            public PlacementContext context;
            
            public SettlementTier tier;
            
            public BuildingQueueRequestHandledDelegate callback;

            public BuildingRequest(Building prefab, PlacementContext context, SettlementTier tier, BuildingQueueRequestHandledDelegate callback) {
                this.prefab = prefab;
                this.context = context;
                this.tier = tier;
                this.callback = callback;
            }

            public void InvokeCallback(BuildingQueueRequestHandledDelegateArgs args) {
                callback?.Invoke(args);
            }
        }
    }
}

/*
 * Turns one logistic request into a list of shipping actions. ResolveRequest first returns the
 * pooled data from the previous call to its pools. It then builds one SenderInfo per usable
 * sender, holding its stocked endpoints, its best receiver and a per-unit cost; stock per endpoint
 * is kept in _endpointInfo and shared between senders. Senders are sorted by cost, and in that
 * order each claims whole vehicles' worth of unassigned stock. Those claims go to the transport
 * solver, and the vehicles it picks become actions drawn from endpoint stock. When partial
 * vehicles are allowed and the solver falls short, the rest is filled greedily from the cheapest
 * leftover supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/RequestResovers/Smart")]
    public class SmartRequestResolver : RequestResolver
    {
        #region Child Types

        /// <summary>
        /// Per-sender data for one ResolveRequest call; endpoints is a pooled list ordered by
        /// transport cost and goes back to the pool through Dispose.
        /// </summary>
        private struct SenderInfo : IDisposable
        {
            public LogisticNetworkUser sender;
            public LogisticNetworkUser receiver;
            /// <summary>
            /// Per-unit cost: the summed endpoint costs plus the per-unit cost of the cheapest
            /// receiver leg; it is both the sort key and the cost handed to the solver.
            /// </summary>
            public float productTransportCost;
            /// <summary>
            /// Number of full vehicles this sender can fill from unassigned endpoint stock, capped
            /// by the request; set only after the senders are sorted.
            /// </summary>
            public int maxVehicleCount;
            public List<LogisticNetworkEndpoint> endpoints;

            public void Dispose()
            {
                ListPool<LogisticNetworkEndpoint>.Return(endpoints);
                endpoints = null;
            }
        }

        /// <summary>
        /// Stock counters for one endpoint plus a pooled cache of dispatch cost per sender; being a
        /// struct, it is copied on every read, so changes must be written back into _endpointInfo.
        /// </summary>
        private struct EndpointInfo : IDisposable
        {
            /// <summary>
            /// Drawn down when actions are created, whereas unsassignedProduct is drawn down
            /// earlier, when vehicle counts are planned; both start at the stored amount.
            /// </summary>
            public int availableProduct;
            public int unsassignedProduct;

            private Dictionary<LogisticNetworkUser, float> transportCost;
            private LogisticNetworkEndpoint endpoint;

            public EndpointInfo(LogisticNetworkEndpoint endpoint) : this()
            {
                availableProduct = 0;
                unsassignedProduct = 0;
                transportCost = DictionaryPool<LogisticNetworkUser, float>.Get();
                this.endpoint = endpoint;
            }

            public float TransportCost(LogisticNetworkUser sender)
            {
                // A sender with no cached cost gets float.MaxValue, which places that endpoint
                // last when sorting.
                return transportCost.GetSafe(sender, float.MaxValue);
            }

            public void AddTransportCost(LogisticNetworkUser sender)
            {
                // Replaces any earlier value for this sender with the predicted cost from the
                // sender's network to this endpoint.
                transportCost[sender] = sender.GetPredictedVehicleDispatchCost(sender.endpointNetwork, endpoint.logistics);
            }

            public void Dispose()
            {
                DictionaryPool<LogisticNetworkUser, float>.Return(transportCost);
            }
        }

        #endregion
        /// <summary>
        /// Lower bound for the cost given to the solver, which divides by that cost when scoring
        /// vehicles.
        /// </summary>
        private const int MINIMAL_DISPATCH_COST = 1;


        /// <summary>
        /// Kept across calls; its solution stays readable only until the next SolveTransport.
        /// </summary>
        private TransportSolver _solver = new SmartTransportSolver();

        private List<SenderInfo> _senderInfo = new List<SenderInfo>();
        private Dictionary<LogisticNetworkEndpoint, EndpointInfo> _endpointInfo = new Dictionary<LogisticNetworkEndpoint, EndpointInfo>();
        /// <summary>
        /// Reused between calls and cleared at the start of each ResolveRequest.
        /// </summary>
        private List<TransportSolver.TransportSoverInput> _solverData = new List<TransportSolver.TransportSoverInput>();


        /// <summary>
        /// Cached comparison delegate plus the sender it reads, so every endpoint sort reuses one
        /// delegate; the parameter field must be set before each sort.
        /// </summary>
        private Comparison<LogisticNetworkEndpoint> _findEndpointsComparison;
        private LogisticNetworkUser _findEndpointsSenderComparisonParam;

        /// <summary>
        /// Cached comparison delegate plus the remaining amount it reads, set by
        /// SortSenderInfoByCost before sorting.
        /// </summary>
        private Comparison<SenderInfo> _generateAdditionalActionsComparison;
        private int _generateAdditionalActionsComparisonRemainingParam;

        #region Request resolving
        /// <summary>
        /// Appends to actions, which is taken from the pool when null; when no sender qualifies, a
        /// new empty list is returned in its place.
        /// </summary>
        public override List<LogisticRequestAction> ResolveRequest(
            LogisticRequest request,
            List<LogisticNetworkUser> possibleReceivers,
            List<LogisticNetworkUser> possibleSenders,
            List<LogisticNetworkEndpoint> forbiddenEndpoints,
            List<LogisticRequestAction> actions = null)
        {
            // info cleanup
            foreach (var senderInfo in _senderInfo)
            {
                // Pooled lists and dictionaries from the last call go back to their pools before
                // the collections are cleared, since clearing first would lose the references.
                senderInfo.Dispose();
            }
            foreach (var endpointInfo in _endpointInfo)
            {
                endpointInfo.Value.Dispose();
            }
            _senderInfo.Clear();
            _endpointInfo.Clear();
            _solverData.Clear();

            // Generate sender infos
            foreach (var possibleSender in possibleSenders)
            {
                // Check if the sender can serve the request (full vehicles only)
                if (request.useFullVehicles && possibleSender.vehicleCapacity > request.remainingAmount)
                {
                    // A sender whose one vehicle holds more than is still needed cannot send a
                    // full vehicle, e.g. capacity 20 against 15 remaining.
                    continue;
                }
                var senderInfo = new SenderInfo()
                {
                    sender = possibleSender
                };

                // Generate ordered list of avilable endpoints
                senderInfo.endpoints = FindEndpoints(possibleSender, request.product, forbiddenEndpoints, senderInfo.endpoints);

                // Find the best receiver for this sender and calculate the shipping cost
                LogisticNetworkUser bestReceiver = null;
                // bestReceiver stays null when no receiver is reachable from this sender.
                float shippingCost = ComputeLowestTransrportCost(possibleSender, request.endpoint, possibleReceivers, out bestReceiver);

                // No receiver found for this sender
                if (bestReceiver == null)
                {
                    continue;
                }

                // Endpoint costs are summed here; together with the
                // receiver leg this gives the sort key and the solver cost.
                senderInfo.productTransportCost = TransportCostSum(senderInfo) + shippingCost;
                senderInfo.receiver = bestReceiver;

                _senderInfo.Add(senderInfo);
            }

            // No sender has a path
            if (_senderInfo.Count == 0)
            {
                // A fresh list is returned even when the caller passed one in.
                actions = new List<LogisticRequestAction>();
                return actions;
            }

            // Sort senders by transport cost
            _senderInfo.Sort((si1, si2) => si1.productTransportCost.CompareTo(si2.productTransportCost));

            // Calculate the maximum number of vehicles required by each sender
            // The vehicle count is later on spread across endpoints of the given sender
            for (int i = 0; i < _senderInfo.Count; i++)
            {
                // Runs in cost order because CalculateMaxVehicleCount consumes the shared
                // unassigned stock, so cheaper senders claim an endpoint's product before costlier
                // ones; the struct copy is updated and stored back.
                var senderInfo = _senderInfo[i];
                senderInfo.maxVehicleCount = CalculateMaxVehicleCount(request, _senderInfo[i].sender, _senderInfo[i].endpoints);
                _senderInfo[i] = senderInfo;
            }

            // Solve the transport problem
            _solver.SolveTransport(request.remainingAmount, GenerateSolverInput(_senderInfo, _solverData));
            // Solution indices refer to positions in _senderInfo in its sorted order, so the list
            // must not be reordered before this call.
            actions = GenerateActions(request, _solver.solution, _senderInfo, _endpointInfo, actions);

            // solutionSize is in product units: with 120 requested and 80 covered, the other 40 go
            // to GenerateAdditionalActions. Requests above the solver's product cap also end up
            // here; with full vehicles only, the shortfall is left unserved.
            if (_solver.solutionSize < request.remainingAmount && !request.useFullVehicles)
            {
                // try better supply based on the rest of the request
                actions = GenerateAdditionalActions(request.remainingAmount - _solver.solutionSize, request, _senderInfo, actions);
            }

            return actions;
        }

        /// <summary>
        /// Logs the solver result, converting each chosen sender's vehicle count into product
        /// units.
        /// </summary>
        private void PrintSolution(TransportSolver solver, string name)
        {
            string log = name + ":";
            log += "\nAMOUNT: " + solver.solutionSize;
            log += "\nCOST: " + solver.solutionCost;
            foreach (var solution in solver.solution)
            {
                log += "\n" + _senderInfo[solution.index].sender.buildingName + " - " + solution.amount * _senderInfo[solution.index].sender.vehicleCapacity;
            }
            Debug.Log(log);
        }
        
        /// <summary>
        /// Puts the sender's own endpoint into preAlloc (taken from the pool when null) when it is
        /// not forbidden, holds the product and has a path onto the sender's network. That
        /// endpoint's EndpointInfo is created or refreshed along with the sender's cost to it, and
        /// the list is then sorted by that cost.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticNetworkEndpoint> FindEndpoints(
            LogisticNetworkUser sender,
            ProductDefinition product,
            List<LogisticNetworkEndpoint> forbiddenEndpoints,
            List<LogisticNetworkEndpoint> preAlloc)
        {
            ListPool<LogisticNetworkEndpoint>.GetIfNull(ref preAlloc);

            if (forbiddenEndpoints.Contains(sender.moduleOwnerEndpoint))
            {
                return preAlloc;
            }

            var amountInStorage = sender.moduleOwnerEndpoint.CountStoredProduct(product, true);
            List<int> path;
            var hasPath = sender.transport.HasPath(sender.moduleOwnerEndpoint.logistics, sender.endpointNetwork);
            if (amountInStorage > 0 && hasPath)
            {
                sender.transport.TryGetPath(sender.moduleOwnerEndpoint.logistics, sender.endpointNetwork, out path);
                if (!_endpointInfo.TryGetValue(sender.moduleOwnerEndpoint, out var endpointInfo))
                {
                    endpointInfo = new EndpointInfo(sender.moduleOwnerEndpoint);
                }
                // Both counters reset to the current stock, even for an endpoint already
                // registered by another sender during this call.
                endpointInfo.unsassignedProduct = endpointInfo.availableProduct = sender.moduleOwnerEndpoint.CountStoredProduct(product, true);
                preAlloc.Add(sender.moduleOwnerEndpoint);
                endpointInfo.AddTransportCost(sender);
                // Written back because endpointInfo is a copy of the stored struct.
                _endpointInfo[sender.moduleOwnerEndpoint] = endpointInfo;
            }

            SortEndpointsByTransportCost(preAlloc, sender);

            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SortEndpointsByTransportCost(List<LogisticNetworkEndpoint> endpoints, LogisticNetworkUser sender)
        {
            // Set before Sort so FindEndpointsComparison reads this sender.
            _findEndpointsSenderComparisonParam = sender;
            if(_findEndpointsComparison == null)
            {
                _findEndpointsComparison = FindEndpointsComparison;
            }
            endpoints.Sort(_findEndpointsComparison);
        }

        /// <summary>
        /// Orders endpoints by ascending cost from the current sender; every endpoint compared must
        /// already be in _endpointInfo, or the dictionary indexer throws.
        /// </summary>
        private int FindEndpointsComparison(LogisticNetworkEndpoint endpoint, LogisticNetworkEndpoint otherEndpoint)
        {
            var sender = _findEndpointsSenderComparisonParam;
            var info = _endpointInfo[endpoint];
            var otherInfo = _endpointInfo[otherEndpoint];
            return info.TransportCost(sender).CompareTo(otherInfo.TransportCost(sender));
        }

        /// <summary>
        /// Per-unit cost via a receiver is the sender-to-receiver dispatch cost divided by vehicle
        /// capacity, plus the receiver's predicted cost on to the target; e.g. dispatch 100,
        /// capacity 20 and onward 3 give 8. Unreachable receivers are skipped; if none remain, the
        /// result is float.MaxValue and a null receiver.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float ComputeLowestTransrportCost(
            LogisticNetworkUser sender,
            LogisticNetworkEndpoint target,
            List<LogisticNetworkUser> recievers,
            out LogisticNetworkUser bestReciever)
        {
            var minCost = float.MaxValue;
            bestReciever = null;

            foreach (var reciever in recievers)
            {
                var dispatchCost = GetDispatchCost(sender, reciever, sender.logisticFleet.vehiclePrefab, sender.logisticPaymentHandler);

                if(dispatchCost < float.MaxValue)
                {
                    dispatchCost /= sender.vehicleCapacity;
                    dispatchCost += reciever.GetPredictedVehicleDispatchCost(reciever.endpointNetwork, target.logistics);
                    if (dispatchCost < minCost)
                    {
                        minCost = dispatchCost;
                        bestReciever = reciever;
                    }
                }
            }

            return minCost;
        }

        /// <summary>
        /// Reserves whole vehicles of unassigned stock. Example: endpoints hold 70 and 60 with 500
        /// remaining and capacity 50, so min(500, 130) = 130, which makes 2 vehicles and 100 units;
        /// the first endpoint gives 70 and the second 30, keeping 30 for later senders.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CalculateMaxVehicleCount(LogisticRequest request, LogisticNetworkUser sender, List<LogisticNetworkEndpoint> endpoints)
        {
            // request the most vehicles that the given endpoints can provide, this number is capped by the request amount

            var maxCount = endpoints.Sum(pe => _endpointInfo[pe].unsassignedProduct);

            // Cap vehicle count by the request amount
            var vehicleCount = Mathf.Min(request.remainingAmount, maxCount) / sender.vehicleCapacity;
            // Integer division already dropped the partial vehicle; this is the stock to reserve.
            maxCount = vehicleCount * sender.vehicleCapacity;

            // spread the vehicles across endpoints
            foreach (var endpoint in endpoints)
            {
                var assignedProduct = Mathf.Min(maxCount, _endpointInfo[endpoint].unsassignedProduct);
                var endpointInfo = _endpointInfo[endpoint];
                endpointInfo.unsassignedProduct -= assignedProduct;
                // Stored back because endpointInfo is a copy.
                _endpointInfo[endpoint] = endpointInfo;
                
                maxCount -= assignedProduct;

                // Stops once this sender's claim is covered, leaving the remaining endpoints
                // untouched.
                if (maxCount <= 0) break;
            }

            return vehicleCount;
        }
        #endregion
        #region Action Generation

        /// <summary>
        /// Adds one input per sender in senderInfo order, so solver indices map back to it; each
        /// cost is raised to at least MINIMAL_DISPATCH_COST.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<TransportSolver.TransportSoverInput> GenerateSolverInput(List<SenderInfo> senderInfo, List<TransportSolver.TransportSoverInput> preAlloc)
        {
            ListPool<TransportSolver.TransportSoverInput>.GetIfNull(ref preAlloc);

            foreach (var info in senderInfo)
            {
                preAlloc.Add(new TransportSolver.TransportSoverInput()
                {
                    available = info.maxVehicleCount,
                    vehicleSize = info.sender.vehicleCapacity,
                    cost = Mathf.Max(MINIMAL_DISPATCH_COST, info.productTransportCost),
                });
            }

            return preAlloc;
        }

        /// <summary>
        /// Converts each solution item's vehicle count into product (amount × capacity) and ships
        /// it from that sender's endpoints.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticRequestAction> GenerateActions(
            LogisticRequest inputRequest,
            ReadOnlyList<TransportSolver.TransportSolutionItem> solution,
            List<SenderInfo> senderInfo,
            Dictionary<LogisticNetworkEndpoint, EndpointInfo> endpointInfo,
            List<LogisticRequestAction> preAlloc)
        {
            ListPool<LogisticRequestAction>.GetIfNull(ref preAlloc);

            foreach (var solutionItem in solution)
            {
                var neededAmount = solutionItem.amount * senderInfo[solutionItem.index].sender.vehicleCapacity;

                TryShippingProduct(neededAmount, inputRequest, senderInfo[solutionItem.index], endpointInfo, preAlloc);
            }

            return preAlloc;
        }

        /// <summary>
        /// Greedy fill of the shortfall: each sender, taken in order of the cost of what it can
        /// offer, ships min(remaining, its available stock) until nothing is left to cover.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticRequestAction> GenerateAdditionalActions(
            int remaining,
            LogisticRequest request,
            List<SenderInfo> senderInfo,
            List<LogisticRequestAction> preAlloc)
        {
            ListPool<LogisticRequestAction>.GetIfNull(ref preAlloc);

            // Sort the senders by shipping cost. We dont care about original vehicle count and we want to prioritize
            // cheaper shipping. Therefore we can just iterate the sorted list and serve requests with cheapest supplies
            // available.
            SortSenderInfoByCost(_senderInfo, remaining);

            // The caller passes _senderInfo, so this loop walks the list sorted above;
            // GenerateActions has already used the solver indices based on the earlier order.
            foreach (var info in senderInfo)
            {
                // Get the available amount of product.
                var available = GetAvailableProduct(info);

                // This sender doesn't have any product available, take the next cheapest one
                if (available <= 0)
                {
                    continue;
                }

                // select the amount of product we want to pay for
                var amount = TryShippingProduct(Mathf.Min(remaining, available), request, info, _endpointInfo, preAlloc);
                // Subtracts the amount actually assigned, which can be lower than the amount asked
                // for.
                remaining -= amount;

                // we need not need anything, exit the loop.
                if (remaining <= 0)
                {
                    break;
                }
            }

            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SortSenderInfoByCost(List<SenderInfo> senderInfo, int remaining)
        {
            // Stored before sorting so GenerateAdditionalActionsComparison reads it.
            _generateAdditionalActionsComparisonRemainingParam = remaining;
            if (_generateAdditionalActionsComparison == null)
            {
                _generateAdditionalActionsComparison = GenerateAdditionalActionsComparison;
            }
            senderInfo.Sort(_generateAdditionalActionsComparison);
        }

        /// <summary>
        /// Compares the per-unit cost each sender would pay for the part of remaining it can
        /// supply, so a sender that can only part-fill a vehicle ranks as costlier.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GenerateAdditionalActionsComparison(SenderInfo info, SenderInfo otherInfo)
        {
            var remaining = _generateAdditionalActionsComparisonRemainingParam;
            var infoAvailable = Mathf.Min(remaining, GetAvailableProduct(info));
            var otherAvailable = Math.Min(remaining, GetAvailableProduct(otherInfo));
            var infoCost = GetShippingCost(info, infoAvailable);
            var otherCost = GetShippingCost(otherInfo, otherAvailable);

            return infoCost.CompareTo(otherCost);
        }

        /// <summary>
        /// Takes up to neededAmount from the sender's endpoints in cost order, adding one action
        /// per endpoint used and lowering its availableProduct; returns the amount covered. E.g. a
        /// need of 30 against endpoints with 20 and 15 yields actions of 20 and 10 and returns 30.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int TryShippingProduct(
            int neededAmount,
            LogisticRequest inputRequest,
            SenderInfo senderInfo,
            Dictionary<LogisticNetworkEndpoint, EndpointInfo> endpointInfo,
            List<LogisticRequestAction> preAlloc)
        {
            var remaining = neededAmount;
            foreach (var endpoint in senderInfo.endpoints)
            {
                if (remaining <= 0) break;

                var info = endpointInfo[endpoint];
                var amountInStorage = Mathf.Min(info.availableProduct, remaining);
                if (amountInStorage <= 0)
                {
                    continue;
                }

                remaining -= amountInStorage;
                preAlloc.Add(new LogisticRequestAction()
                {
                    product = inputRequest.product,
                    destination = inputRequest.endpoint,
                    destinationUser = senderInfo.receiver,
                    originUser = senderInfo.sender,
                    origin = endpoint,
                    amount = amountInStorage
                });

                info.availableProduct -= amountInStorage;
                // Written back because info is a copy of the stored struct.
                endpointInfo[endpoint] = info;
            }
            var requestedAmount = (neededAmount - remaining);
            return requestedAmount;
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// Returns float.MaxValue, which callers treat as unreachable, when the buildings have
        /// different prefabs or no path exists; otherwise asks the payment handler for the dispatch
        /// cost of one vehicle over the path distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected float GetDispatchCost(TransportManagerUser origin, TransportManagerUser destination, Vehicle vehicle, TransportRequestPaymentHandlerBehaviour paymentHandler)
        {
            List<int> path = null;
            if (origin.building.prefab != destination.building.prefab || !TryGetPath(origin, destination, vehicle.networkManager, out path))
            {
                return float.MaxValue;
            }

            return paymentHandler.GetVehicleDispatchCost(origin.logistics, destination.logistics, vehicle, vehicle.networkManager.CalculateDistance(path), 1);
        }

        /// <summary>
        /// Scales the per-unit cost by how full a vehicle would be: cost × capacity / min(capacity,
        /// amount); e.g. with cost 3 and capacity 10, amount 4 gives 7.5 and amount 10 or more
        /// gives 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetShippingCost(SenderInfo info, int amount)
        {
            return info.productTransportCost * info.sender.vehicleCapacity / Mathf.Min(info.sender.vehicleCapacity, amount);
        }

        /// <summary>
        /// Sums stock not yet turned into actions across the sender's endpoints.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetAvailableProduct(SenderInfo info)
        {
            var available = 0;
            foreach (var endpoint in info.endpoints)
            {
                available += _endpointInfo[endpoint].availableProduct;
            }
            return available;
        }

        /// <summary>
        /// Sums this sender's cached cost to each of its endpoints.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float TransportCostSum(SenderInfo info)
        {
            var cost = 0f;
            foreach (var endpoint in info.endpoints)
            {
                cost += _endpointInfo[endpoint].TransportCost(info.sender);
            }
            return cost;
        }
        #endregion
    }
}

/*
 * Wraps one endpoint's logistic request for UI binding. The request may be null, so a row can
 * still offer product selection. Getters read the request and the active player's logistic
 * network, and mutators edit the request directly. Priority changes are the exception: they are
 * raised as events for a listener to reorder. The status labels form a chain: no users in range
 * comes first, then earlier unfulfilled requests, then under vehicle capacity, and the available
 * amount is shown only when none of these apply.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	/// <summary>
	/// View model for logistic requests, meaning the processing of data between the UI and the logistic requests of 
	/// endpoints.
	/// </summary>
	public class LogisticRequestViewModel {
		
		#region Public delegates

		public event Action<LogisticRequestViewModel> moveUpRequested;
		public event Action<LogisticRequestViewModel> moveDownRequested;

		#endregion Public delegates
		
		public LogisticNetworkEndpoint endpoint { get; set; }
		public LogisticRequest request { get; set; }

		public LogisticRequestViewModelContext context { get; set; }
		
		// View bound properties
		
		// Request
		public bool hasRequest => request;
		public string endpointName => endpoint?.buildingName;
		public List<ProductDefinition> selectableProducts => endpoint?.logistics.acceptedProducts;
		public ProductDefinition product => request?.product;
		public SVGImporter.SVGAsset productIcon => product?.svgIcon;
		public string productName => product?.productName;
		public int requestedAmount { get => request?.requestedAmount ?? 0; set { if (request) { request.requestedAmount = value; } } }
		public bool infiniteAmount => request && request.infinite;
		public bool isRequestActive => request && request.active;
		public bool fillVehicles => request && request.useFullVehicles;
		public string expensesThisMonth => Currency.ToString(request?.expenses.expensesThisMonth ?? 0);
		public string expensesLastMonth => Currency.ToString(request?.expenses.expensesLastMonth ?? 0);
		public List<NetworkGraph> graphs => Player.activeActor.logisticNetwork.graphs;
		public HashSet<Building> allowedGraphs => request?.allowedGraphs;
		
		// Context
		public bool isRequestsModuleContext => context == LogisticRequestViewModelContext.REQUESTS_MODULE;
		public bool isLogisticRoutesPanelContext => context == LogisticRequestViewModelContext.LOGISTIC_ROUTES_PANEL;

		public int availableAmount => ComputeAvailableAmount();
		/// <summary>
		/// Zero unless both an endpoint and a selected product exist.
		/// </summary>
		public int storedAmountAtEndpoint => endpoint && product ? endpoint.storage.Count(product) : 0;
		public int amountBeingMoved => request?.amountBeingMoved ?? 0;
		public bool canIncreasePriority => request && Player.activeActor.logisticNetwork.CanIncreaseRequestPriority(request);
		public bool canDecreasePriority=> request && Player.activeActor.logisticNetwork.CanDecreaseRequestPriority(request);

		public string requestName => request?.requestName;

		private int storageCapacity => endpoint?.storage.GetSlots() ?? 0;

		
		/// <summary>
		/// True as soon as any graph in the active player's network has a user in range of the
		/// request's endpoint. It is false when there is no request or no endpoint.
		/// </summary>
		public bool hasAnyUserInRange { get {
			if (!request?.endpoint) {
				return false;
			}
			foreach (var graph in graphs) {
				if (graph.TryGetInRange(request.endpoint, out var user)) {
					return true;
				}
			}
			return false;
		} }
		
		/// <summary>
		/// Walks the product's requests in ascending priority value. If this request is reached
		/// first, the result is false. If an active request that is not fulfilled or soon fulfilled
		/// comes before it, the loop breaks and the result is true. A request missing from the list
		/// also yields true. The pooled list is returned on both exits.
		/// </summary>
		public bool hasPreviousUnfulfilledRequests { get {
			if (!request) {
				return false;
			}
			var requests = Player.activeActor.logisticNetwork.GetRequests(product);
			requests.Sort((x, y) => x.priority.CompareTo(y.priority));
			foreach (var otherRequest in requests) {
				if (otherRequest == request) {
					ListPool<LogisticRequest>.Return(requests);
					return false;
				}
				if (!otherRequest.fulfilledOrWillBeSoon && otherRequest.active) {
					break;
				}
			}
			ListPool<LogisticRequest>.Return(requests);
			return true;
		} }
		
		/// <summary>
		/// Takes the smallest vehicle capacity among the allowed graphs. For example, with
		/// capacities 20 and 12 and 10 requested, 10 &lt; 12 gives true. With no allowed graphs the
		/// capacity stays int.MaxValue.
		/// </summary>
		public bool isUnderCapacity { get {
			if (!request) {
				return false;
			}
			var vehicleCapacity = int.MaxValue;
			foreach (var graph in graphs) {
				if (request.allowedGraphs.Contains(graph.prefab)) {
					vehicleCapacity = Mathf.Min(vehicleCapacity, graph.prefabNetworkUser.logisticFleet.GetVehicleCapacity(product, Player.activeActor));
				}
			}
			return requestedAmount < vehicleCapacity;
		} }
		
		public bool showNoUsersInRangeLabel => !hasAnyUserInRange;
		public bool showHasPreviousUnfilledRequestsLabel => !showNoUsersInRangeLabel && hasPreviousUnfulfilledRequests;
		/// <summary>
		/// The under-capacity label is only considered when the request uses full vehicles.
		/// </summary>
		public bool showIsUnderCapacity => !showNoUsersInRangeLabel && !showHasPreviousUnfilledRequestsLabel && (request?.useFullVehicles ?? false ? isUnderCapacity : false);
		public bool showAvailableAmount => !showNoUsersInRangeLabel && !showHasPreviousUnfilledRequestsLabel && !showIsUnderCapacity;

		
		#region Public properties

		/// <summary>
		/// A null product cancels any existing request. Without a request, a new one is made with
		/// an infinite amount. Otherwise the product is swapped in place.
		/// </summary>
		public void SetProduct(ProductDefinition product) { if (!product) { Clear(); return; }
			if (!request) {
				request = endpoint.MakeRequest(product, LogisticRequest.INFINITE);
			} else {
				request.product = product;
			}
		}
		/// <summary>
		/// Cancels the request at the endpoint and drops the reference, so hasRequest turns false.
		/// </summary>
		public void Clear() { if (!request) { return; } endpoint.CancelRequest(request); request = null; }
		public void ToggleActive() { if (request) { request.active = !request.active; } }
		public void ToggleFillVehicles() { if (request) { request.useFullVehicles = !request.useFullVehicles; } }
		/// <summary>
		/// Unparseable input is ignored. Parsed values are clamped to the endpoint's storage slots;
		/// for example, "250" with 100 slots becomes 100.
		/// </summary>
		public void SetRequestedAmountFromInputString(string inputString) { if (int.TryParse(inputString, out var amount)) { requestedAmount = Mathf.Clamp(amount, 0, storageCapacity); } }
		/// <summary>
		/// Going past storage capacity jumps to int.MaxValue. At int.MaxValue, the sum overflows
		/// negative in unchecked arithmetic, so the first test fails and the second resets to 0.
		/// For example, with capacity 100 and step 10: 95 becomes int.MaxValue, then 0, then 10.
		/// </summary>
		public void IncrementRequestedAmount(int amount) {
			if (requestedAmount + amount > storageCapacity) { requestedAmount = int.MaxValue; return; }
			if (requestedAmount == int.MaxValue) { requestedAmount = 0; return; }
			requestedAmount += amount;
		}

		/// <summary>
		/// Dropping below 0 jumps to int.MaxValue, and stepping down from int.MaxValue lands on
		/// storage capacity. For example, with step 10 and 100 slots: 5 becomes int.MaxValue, then
		/// 100, then 90.
		/// </summary>
		public void DecrementRequestedAmount(int amount) {
			if (requestedAmount - amount < 0) { requestedAmount = int.MaxValue; return; }
			if (requestedAmount == int.MaxValue) { requestedAmount = storageCapacity; return; }
			requestedAmount -= amount;
		}
		
		public void LookAtEndpoint() { if (endpoint) { ManagerBehaviour<CameraManager>.instance.LookAt(endpoint.building, LookAtMovementType.IMMEDIATE, 1.0f); } }
		/// <summary>
		/// Raising priority fires moveDownRequested and lowering fires moveUpRequested. The
		/// listener decides how that maps onto list order.
		/// </summary>
		public void IncreasePriority() { moveDownRequested?.Invoke(this); }
		public void DecreasePriority() { moveUpRequested?.Invoke(this); }
		public void SetName(string name) { if (request) { request.nameOverride = name?.Trim(); } }
	
		#endregion
		
		#region Private methods

		/// <summary>
		/// Sums stored product at the endpoints of senders across all allowed graphs. Each endpoint
		/// is counted once even if several graphs reach it. An endpoint is skipped when its own
		/// request for the product is active with a priority value not greater than this one.
		/// </summary>
		private int ComputeAvailableAmount() {
			if (!request) {
				return 0;
			}
			var sum = 0;

			// Dedup endpoints
			var checkedEndpoints = HashSetPool<LogisticNetworkEndpoint>.Get();
			var senders = ListPool<LogisticNetworkUser>.Get();

			foreach (var graphPrefab in allowedGraphs) {
				if (!Player.activeActor.logisticNetwork.TryGetGraphForPrefab(graphPrefab, out var graph) || graph == null) {
					continue;
				}
				graph.GetSenders(endpoint, product, senders);
				foreach (var sender in senders) {
					if (!checkedEndpoints.Add(sender.moduleOwnerEndpoint)) {
						continue;
					}
					// This local shadows the request property, so this.request refers to the row's
					// own request.
					var request = sender.moduleOwnerEndpoint.GetRequest(this.request.product);
					if (request == null || !request.active || request.priority > this.request.priority) {
						sum += sender.moduleOwnerEndpoint.CountStoredProduct(product);
					}
				}
				// Emptied so the next graph's senders are gathered into a clean list.
				senders.Clear();
			}
			// Both pooled collections are handed back before returning.
			ListPool<LogisticNetworkUser>.Return(senders);
			HashSetPool<LogisticNetworkEndpoint>.Return(checkedEndpoints);

			return sum;
		}
		

		#endregion
	}
}

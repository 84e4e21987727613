/*
 * Runs a building's manual delivery slots, each pairing a product with a destination and
 * optionally a source building that ships on its behalf. Each time the base class allows requests,
 * a scheduler picks a slot. GetRequestedAmount sizes the load from vehicle capacity, stock at the
 * origin, space and cap at the destination, and any contract or event limit. The request is then
 * enqueued on the slot's transport and its handle is stored in both the slot's activeRequests and
 * _requestToSlot, which CleanUpRequest keeps in step on validation, cancellation, completion and
 * destination loss. Slot change handlers keep path registrations with the right transport manager,
 * and savegames store slots plus the request map as slot indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
	public class ManualDestinationManager : TransportManagerUser, ITransportRequestValidatorBehaviour, IManualProductProvider, ICopyableSettings, IBuildingCreatedCallbackReceiver, IWorldReadyListener, ILateWorldReadyListener
	{
		public virtual SVGImporter.SVGAsset graphIcon => building.svgIcon;

		/// <summary>
		/// In infinite mode reads as int.MaxValue and ignores writes; otherwise a changed value
		/// resizes the slot list through UpdateSlots.
		/// </summary>
		public int slotCount
		{
			get
			{
				if (infiniteSlots)
				{
					return int.MaxValue;
				}
				return _slotCount;
			}
			set
			{
				if (!infiniteSlots && _slotCount != value)
				{
					_slotCount = value;
					UpdateSlots();
				}
			}
		}

		/// <summary>
		/// The owner's flag can force infinite mode even when the serialized flag is off; a prefab has no owner.
		/// </summary>
		public bool infiniteSlots => _infiniteSlots || building.buildingOwner != null && building.buildingOwner.infiniteManualDestinations;

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<ManualDestinationSlot> slots => _slots;

		private TransportPriorityResolver transportPriority => _transportPriority.Get(this);

		private const string INVALID_REQUEST_TO_SLOT_MAPPING_ERROR = "Invalid Transport Request to Manual Destination Slot mapping.";

		[SerializeField]
		private int _slotCount = 3;

		[SerializeField]
		private bool _infiniteSlots;

		[SerializeField]
		private List<ManualDestinationSlot> _slots;

		/// <summary>
		/// Null or empty selects the road network in Awake; any other value is looked up by name.
		/// </summary>
		public string networkName;

		public bool canWaitTillVehicleFull;

		/// <summary>
		/// Buildings that ship on this manager's behalf; kept in step with request-handled
		/// subscriptions by AddSource, RemoveSource and OnWorldBecameReady.
		/// </summary>
		public HashSet<ManualDestinationSource> sources { get; } = new HashSet<ManualDestinationSource>();

		/// <summary>
		/// Chooses which slot MakeTransportRequests serves next; created in Awake with a
		/// back-reference to this manager.
		/// </summary>
		[SavegameSerialized]
		protected ManualDestinationScheduler _scheduler;

		/// <summary>
		/// Staging copy of the slots, filled by OnSavegameSerialize and emptied by
		/// AfterSavegameLoad.
		/// </summary>
		[SavegameSerialized]
		protected List<ManualDestinationSlot> _savegameSlots = new List<ManualDestinationSlot>();

		/// <summary>
		/// Request handle to index in _slots; an index of -1 means the slot was no longer listed
		/// and is skipped on load.
		/// </summary>
		[SavegameSerialized]
		protected Dictionary<TransportRequestHandle, int> _savegameRequestToSlot;

		/// <summary>
		/// Every request this manager enqueued that has not been cleaned up; each value's
		/// activeRequests should hold the same handle.
		/// </summary>
		private Dictionary<TransportRequestHandle, ManualDestinationSlot> _requestToSlot;

		private LazyComponentRef<TransportPriorityResolver> _transportPriority;

		private NetworkManager _network;

		/// <summary>
		/// Only acts when the slot has no cap yet (0) and has a destination and product. Prefers
		/// the origin's default maximum for sending, otherwise the destination's default for
		/// receiving, and writes the result to the destination storage.
		/// </summary>
		private static void OverrideMaxAcceptedAtDestination(ManualDestinationSlot slot)
		{
			if (slot.maxAcceptedAtDestination != 0 || !slot.destination || !slot.product)
			{
				return;
			}
			IProductStorage originStorage = slot.origin.productStorage;
			IProductStorage destinationStorage = slot.destination.productStorage;
			if (slot.origin && originStorage != null && originStorage.TryGetDefaultMaxAcceptedFrom(slot.product, out var count))
			{
				destinationStorage.SetMaxAccepted(slot.product, count);
			}
			else if (destinationStorage != null && destinationStorage.TryGetDefaultMaxAcceptedTo(slot.product, out count))
			{
				destinationStorage.SetMaxAccepted(slot.product, count);
			}
		}

		/// <summary>
		/// Base version returns the list it was given, or one from ListPool when null, without
		/// adding entries; overrides fill it.
		/// </summary>
		public virtual List<ManualDestinationSource> GetSourcePrefabs(List<ManualDestinationSource> pre = null)
		{
			ListPool<ManualDestinationSource>.GetIfNull(ref pre);
			return pre;
		}

		/// <summary>
		/// Drops the current slots, unhooking their events, and adopts the deserialized ones with
		/// handlers reattached. The request map is rebuilt before any slot is removed or inserted,
		/// because the saved indices refer to the order saved in _savegameSlots. Finally each
		/// slot's active requests are scrubbed of invalid handles and of those whose origin is
		/// neither this building nor one of its sources.
		/// </summary>
		public virtual void AfterSavegameLoad()
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				RemoveSlot(i);
			}
			foreach (ManualDestinationSlot savegameSlot in _savegameSlots)
			{
				savegameSlot.sourceChanged += OnSlotSourceChanged;
				savegameSlot.destinationChanged += OnSlotDestinationChanged;
				savegameSlot.productChanged += OnSlotProductChange;
				savegameSlot.destinationAcceptedProductsChanged += OnSlotDestinationAcceptedProductsChanged;
				_slots.Add(savegameSlot);
			}
			_savegameSlots.Clear();
			if (_savegameRequestToSlot != null)
			{
				foreach (KeyValuePair<TransportRequestHandle, int> item in _savegameRequestToSlot)
				{
					// Negative indices come from OnSavegameSerialize when IndexOf failed, so these
					// entries are dropped.
					if (item.Value >= 0)
					{
						_requestToSlot[item.Key] = _slots[item.Value];
					}
				}
				_savegameRequestToSlot = null;
			}
			// Same pruning as UpdateSlots: destination-less slots go and one empty slot is
			// inserted at the front.
			if (infiniteSlots)
			{
				for (int i = _slots.Count - 1; i >= 0; i--)
				{
					if (!_slots[i].destination)
					{
						RemoveSlot(i);
					}
				}
				InsertNewSlot();
			}
			foreach (ManualDestinationSlot slot in slots)
			{
				for (int i = slot.activeRequests.Count - 1; i >= 0; i--)
				{
					TransportRequestHandle transportRequestHandle = slot.activeRequests[i];
					if (!transportRequestHandle.IsValidHandle || !IsRequestFromHere(transportRequestHandle))
					{
						Debug.LogError($"Slot {i} of '{buildingName}' had null or invalid active request!");
						slot.activeRequests.RemoveAt(i);
						// An invalid handle was never a valid dictionary key, so only valid
						// handles are removed from _requestToSlot.
						if (transportRequestHandle.IsValidHandle)
						{
							Debug.LogError($"Request had invalid state. Removed from request to slot dictionary: {_requestToSlot.Remove(transportRequestHandle)}.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches by prefab, so any building built from the same prefab counts.
		/// </summary>
		public bool HasSourceOfType(Building prefab)
		{
			foreach (ManualDestinationSource source in sources)
			{
				if (source.building.prefab == prefab)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Infinite mode removes every slot without a destination and inserts one empty slot at
		/// index 0. Finite mode first appends up to _slotCount, then trims from the end; for
		/// example, with _slotCount 3 and 5 slots, indices 4 and 3 are removed.
		/// </summary>
		public void UpdateSlots()
		{
			if (infiniteSlots)
			{
				for (int i = _slots.Count - 1; i >= 0; i--)
				{
					if (!_slots[i].destination)
					{
						RemoveSlot(i);
					}
				}
				InsertNewSlot();
				return;
			}
			UpdateSlotsNewOnly();
			for (int i = _slots.Count - 1; i >= _slotCount; i--)
			{
				RemoveSlot(i);
			}
		}

		/// <summary>
		/// Only appends, never removes; with 1 slot and _slotCount 3, two empty slots are added.
		/// Does nothing in infinite mode.
		/// </summary>
		public void UpdateSlotsNewOnly()
		{
			if (!infiniteSlots)
			{
				for (int i = _slots.Count; i < _slotCount; i++)
				{
					AddNewSlot();
				}
			}
		}

		public void ClearSlot(int slotIndex)
		{
			ClearSlot(_slots[slotIndex]);
		}

		/// <summary>
		/// Reselecting the default product afterwards lets a single-output building keep a product
		/// in the cleared slot.
		/// </summary>
		public void ClearSlot(ManualDestinationSlot slot)
		{
			slot.Clear();
			SelectDefaultProductIfNeeded(slot);
		}

		public void ClearAllSlots()
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				ManualDestinationSlot slot = _slots[i];
				ClearSlot(slot);
			}
		}

		/// <summary>
		/// The transport is only asked to cancel a request it still holds, but the local
		/// bookkeeping is always cleaned.
		/// </summary>
		public void CancelRequest(TransportRequestHandle request, ManualDestinationSlot slot, BuildingTransportManager transportManager)
		{
			if (transportManager.HasRequest(request))
			{
				transportManager.CancelRequest(request);
			}
			CleanUpRequest(request, slot);
		}

		public void CancelSlotRequests(ManualDestinationSlot slot, BuildingTransportManager transportManager)
		{
			// Walks backwards because CleanUpRequest removes entries from slot.activeRequests
			// during the loop.
			for (int i = slot.activeRequests.Count - 1; i >= 0; i--)
			{
				CancelRequest(slot.activeRequests[i], slot, transportManager);
			}
		}

		/// <summary>
		/// With no source, no destination or a destination built from the source's prefab, the
		/// destination is used as is. Otherwise the destination building must have a source of the
		/// same prefab, whose logistics becomes the real target. If no such source exists the
		/// result is null.
		/// </summary>
		public BuildingLogistics GetDestinationForSource(ManualDestinationSource source, BuildingLogistics destination)
		{
			if (!source || !destination || destination.building.prefab == source.building.prefab)
			{
				return destination;
			}
			if (destination.building.manualDestinations)
			{
				foreach (ManualDestinationSource destinationSource in destination.building.manualDestinations.sources)
				{
					if (destinationSource.building.prefab == source.building.prefab)
					{
						return destinationSource.logistics;
					}
				}
			}
			return null;
		}

		public BuildingLogistics GetDestinationForSlot(ManualDestinationSlot slot)
		{
			return GetDestinationForSource(slot.source, slot.destination);
		}

		/// <summary>
		/// Without a source the slot ships from this building's own transport.
		/// </summary>
		public BuildingTransportManager GetTransportForSlot(ManualDestinationSlot slot)
		{
			if (!slot.source)
			{
				return transport;
			}
			return slot.source.transport;
		}

		/// <summary>
		/// Without a source the slot uses the network chosen in Awake.
		/// </summary>
		public NetworkManager GetNetworkForSlot(ManualDestinationSlot slot)
		{
			if (!slot.source)
			{
				return _network;
			}
			return slot.source.network;
		}

		public void AddSource(ManualDestinationSource source)
		{
			sources.Add(source);
			source.transport.requestHandled += OnRequestHandled;
			// Slots sent through the source need its road path to this building (ValidateRequestForSlot).
			source.transport.AddPath(logistics, ConnectivityNetworks.Road);
		}

		/// <summary>
		/// Slots using the source are detached only when it was in the set, but the request-handled
		/// handler is unsubscribed in either case.
		/// </summary>
		public void RemoveSource(ManualDestinationSource source)
		{
			if (sources.Remove(source))
			{
				foreach (ManualDestinationSlot slot in slots)
				{
					if (slot.source == source)
					{
						slot.source = null;
					}
				}
			}
			source.transport.requestHandled -= OnRequestHandled;
		}

		/// <summary>
		/// Returns the first slot in list order with no destination, or null.
		/// </summary>
		public ManualDestinationSlot GetSlotWithoutDestination()
		{
			foreach (ManualDestinationSlot slot in slots)
			{
				if (!slot.destination)
				{
					return slot;
				}
			}
			return null;
		}

		/// <summary>
		/// When no blank slot exists, a new one is appended at the end, even in infinite mode.
		/// </summary>
		public ManualDestinationSlot GetOrAddSlotWithoutDestination()
		{
			return GetSlotWithoutDestination() ?? AddNewSlot();
		}

		/// <summary>
		/// A null product or destination acts as a wildcard, and the first match in list order
		/// wins; HasSlot(null, d) thus asks whether any slot still targets d.
		/// </summary>
		public bool TryGetSlot(ProductDefinition product, BuildingLogistics destination, out ManualDestinationSlot slot)
		{
			slot = null;
			foreach (ManualDestinationSlot candidate in slots)
			{
				if ((product == null || product == candidate.product) && (destination == null || destination == candidate.destination))
				{
					slot = candidate;
					return true;
				}
			}
			return false;
		}

		public bool HasSlot(ProductDefinition product, BuildingLogistics destination)
		{
			ManualDestinationSlot slot;
			return TryGetSlot(product, destination, out slot);
		}

		/// <summary>
		/// Uses the source's transport, payment handler and network when the slot has a source, and
		/// the resolved destination.
		/// </summary>
		public float GetPredictedVehicleDispatchCost(ManualDestinationSlot slot)
		{
			return GetPredictedVehicleDispatchCostCommon(GetTransportForSlot(slot), GetPaymentHandlerForSlot(slot), GetNetworkForSlot(slot), GetDestinationForSlot(slot));
		}

		/// <summary>
		/// Request entries are stored as indices into _slots because AfterSavegameLoad rebuilds the
		/// map against the reloaded slot list.
		/// </summary>
		public void OnSavegameSerialize()
		{
			_savegameSlots.Clear();
			foreach (ManualDestinationSlot slot in _slots)
			{
				_savegameSlots.Add(slot);
			}
			_savegameRequestToSlot = _requestToSlot.ToDictionary((KeyValuePair<TransportRequestHandle, ManualDestinationSlot> kv) => kv.Key, (KeyValuePair<TransportRequestHandle, ManualDestinationSlot> kv) => _slots.IndexOf(kv.Value));
		}

		/// <summary>
		/// Any error left from an earlier check is cleared first, so each validation starts fresh.
		/// Every rejecting branch also cleans the request from the bookkeeping before returning
		/// false. A slot served by a source needs two paths: from the source's transport to this
		/// building, and from the destination's transport to its module owner.
		/// </summary>
		protected virtual bool ValidateRequestForSlot(TransportRequestHandle request, ManualDestinationSlot slot)
		{
			if (slot.hasError)
			{
				if (!errors.Remove(slot.validationError))
				{
					Debug.LogError($"Error not found for slot {slots.IndexOf(slot)}");
				}
				slot.validationError = TransportError.NONE;
			}
			if (slot.paused)
			{
				CleanUpRequest(request, slot);
				return false;
			}
			BuildingTransportManager transportForSlot = GetTransportForSlot(slot);
			if (transportForSlot != transport)
			{
				NetworkManager network = ConnectivityNetworks.Road;
				if (!transportForSlot.HasPath(base.logistics, network))
				{
					CleanUpRequest(request, slot);
					return false;
				}
				ModuleOwner moduleOwner = request.destination.building.module.moduleOwner;
				if (!request.destination.transport.HasPath(moduleOwner.logistics, network))
				{
					CleanUpRequest(request, slot);
					return false;
				}
			}
			VehicleQueue vehicleQueueForSlot = GetVehicleQueueForSlot(slot);
			if (!CommonValidation(request, slot, vehicleQueueForSlot, transportForSlot, out var validationError) || !slot.DestinationAcceptsProduct())
			{
				// A failed check whose error is not a TransportError error still rejects the
				// request but records nothing.
				if (TransportError.IsError(validationError))
				{
					errors.Add(validationError);
					slot.validationError = validationError;
				}
				CleanUpRequest(request, slot);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Drops a source that the destination building cannot receive, because
		/// GetDestinationForSource would find no matching source there.
		/// </summary>
		private void ValidateSource(ManualDestinationSlot slot)
		{
			if (!slot.hasValidDestinationAndProduct || !slot.source)
			{
				return;
			}
			ManualDestinationManager manualDestinations = slot.destination.building.manualDestinations;
			if (!slot.hasValidDestinationAndProduct || !manualDestinations || !manualDestinations.HasSourceOfType(slot.source.building.prefab))
			{
				slot.source = null;
			}
		}

		private ManualDestinationSlot AddNewSlot()
		{
			ManualDestinationSlot manualDestinationSlot = CreateEmptySlot();
			_slots.Add(manualDestinationSlot);
			return manualDestinationSlot;
		}

		/// <summary>
		/// Index 0 keeps the blank slot of infinite mode at the front of the list.
		/// </summary>
		private ManualDestinationSlot InsertNewSlot(int slotIndex = 0)
		{
			ManualDestinationSlot manualDestinationSlot = CreateEmptySlot();
			_slots.Insert(slotIndex, manualDestinationSlot);
			return manualDestinationSlot;
		}

		/// <summary>
		/// The default product is set before the change handlers are attached, so
		/// OnSlotProductChange does not run for it.
		/// </summary>
		private ManualDestinationSlot CreateEmptySlot()
		{
			ManualDestinationSlot manualDestinationSlot = new ManualDestinationSlot();
			manualDestinationSlot.destinationManager = this;
			SelectDefaultProductIfNeeded(manualDestinationSlot);
			manualDestinationSlot.sourceChanged += OnSlotSourceChanged;
			manualDestinationSlot.destinationChanged += OnSlotDestinationChanged;
			manualDestinationSlot.productChanged += OnSlotProductChange;
			manualDestinationSlot.destinationAcceptedProductsChanged += OnSlotDestinationAcceptedProductsChanged;
			manualDestinationSlot.waitTillVehicleFull = GameOptions.autoWaitTillFull;
			return manualDestinationSlot;
		}

		/// <summary>
		/// With no outgoing products the slot is cleared. When the building cannot accept and
		/// provide all products, or has at most one outgoing product, a slot with no product or
		/// with zero stock of it is reset to the first outgoing product. For example, with outgoing
		/// [A, B], canAcceptAndProvideAll false and 0 of B in stock, a slot on B becomes A.
		/// Otherwise the slot is left alone.
		/// </summary>
		private void SelectDefaultProductIfNeeded(ManualDestinationSlot slot)
		{
			if (logistics.outgoing.Count == 0)
			{
				slot.Clear();
			}
			else if (!logistics.canAcceptAndProvideAll || logistics.outgoing.Count <= 1)
			{
				if (!slot.product || storage.Count(slot.product) == 0)
				{
					slot.Clear();
					slot.product = logistics.outgoing[0];
				}
			}
		}

		/// <summary>
		/// Handlers are detached so a removed slot can no longer call back into this manager.
		/// </summary>
		private void RemoveSlot(int slotIndex)
		{
			ManualDestinationSlot manualDestinationSlot = _slots[slotIndex];
			manualDestinationSlot.destinationAcceptedProductsChanged -= OnSlotDestinationAcceptedProductsChanged;
			manualDestinationSlot.productChanged -= OnSlotProductChange;
			manualDestinationSlot.destinationChanged -= OnSlotDestinationChanged;
			manualDestinationSlot.sourceChanged -= OnSlotSourceChanged;
			_slots.RemoveAt(slotIndex);
		}

		private void RemoveSlot(ManualDestinationSlot slot)
		{
			int slotIndex = _slots.IndexOf(slot);
			if (slotIndex >= 0)
			{
				RemoveSlot(slotIndex);
			}
		}

		/// <summary>
		/// Requests on the slot's transport are cancelled and any error cleared. The old
		/// destination's path is dropped only when no slot still targets it, and the new one is
		/// added when destination and product are valid. In infinite mode, a slot that loses its
		/// destination is removed and a slot that gains one gets a fresh blank slot in front, so
		/// one empty slot stays available.
		/// </summary>
		private void OnSlotDestinationChanged(ManualDestinationSlot slot, BuildingLogistics destinationBefore)
		{
			CancelSlotRequests(slot, GetTransportForSlot(slot));
			if (TransportError.IsError(slot.validationError))
			{
				errors.Remove(slot.validationError);
				slot.validationError = TransportError.NONE;
			}
			if (destinationBefore && !HasSlot(null, destinationBefore))
			{
				GetTransportForSlot(slot).RemovePath(destinationBefore, GetNetworkForSlot(slot));
			}
			ValidateSource(slot);
			if (slot.hasValidDestinationAndProduct)
			{
				GetTransportForSlot(slot).AddPath(GetDestinationForSlot(slot), GetNetworkForSlot(slot));
			}
			OverrideMaxAcceptedAtDestination(slot);
			if (infiniteSlots)
			{
				if (destinationBefore && !slot.destination)
				{
					RemoveSlot(slot);
				}
				else if (!destinationBefore && slot.destination)
				{
					slot.waitTillVehicleFull = GameOptions.autoWaitTillFull;
					InsertNewSlot();
				}
			}
			slot.autoMaxAccepted = false;
		}

		/// <summary>
		/// A destination that will not accept the new product from the origin's owner is dropped.
		/// </summary>
		private void OnSlotProductChange(ManualDestinationSlot slot, ProductDefinition productBefore)
		{
			if (slot.destination)
			{
				if (!slot.destination.Accepts(slot.origin.owner, slot.product))
				{
					slot.destination = null;
				}
				OverrideMaxAcceptedAtDestination(slot);
			}
		}

		/// <summary>
		/// Clears the slot once its destination stops accepting the product from the origin's
		/// owner.
		/// </summary>
		private void OnSlotDestinationAcceptedProductsChanged(ManualDestinationSlot slot)
		{
			if (!slot.destination.Accepts(slot.origin.owner, slot.product))
			{
				slot.Clear(false);
			}
		}

		/// <summary>
		/// The old source's transport and network are captured first, since the slot already points
		/// at the new source. Its requests are cancelled there, and its path is removed when no
		/// slot still targets that destination. When the slot has a destination, the path from the
		/// new transport is then added.
		/// </summary>
		private void OnSlotSourceChanged(ManualDestinationSlot slot, ManualDestinationSource oldSource)
		{
			BuildingTransportManager sourceTransport = (oldSource ? oldSource.transport : transport);
			NetworkManager network = (oldSource ? oldSource.network : _network);
			BuildingLogistics destinationForSource = GetDestinationForSource(oldSource, slot.destination);
			CancelSlotRequests(slot, sourceTransport);
			if (TransportError.IsError(slot.validationError))
			{
				errors.Remove(slot.validationError);
				slot.validationError = TransportError.NONE;
			}
			if (slot.destination)
			{
				if (destinationForSource && !HasSlot(null, destinationForSource))
				{
					sourceTransport.RemovePath(destinationForSource, network);
				}
				BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
				if (destinationForSlot)
				{
					NetworkManager networkForSlot = GetNetworkForSlot(slot);
					GetTransportForSlot(slot).AddPath(destinationForSlot, networkForSlot);
				}
			}
		}

		private VehicleQueue GetVehicleQueueForSlot(ManualDestinationSlot slot)
		{
			if (!slot.source)
			{
				return vehicleQueue;
			}
			return slot.source.vehicleQueue;
		}

		private ITransportRequestPaymentHandlerBehaviour GetPaymentHandlerForSlot(ManualDestinationSlot slot)
		{
			if (!slot.source)
			{
				return paymentHandler;
			}
			return slot.source.paymentHandler;
		}

		/// <summary>
		/// A zero amount yields TransportRequestHandle.INVALID, which MakeTransportRequests skips.
		/// </summary>
		private TransportRequestHandle MakeRequestForSlot(ManualDestinationSlot slot)
		{
			int requestedAmount = GetRequestedAmount(slot);
			if (requestedAmount <= 0)
			{
				return TransportRequestHandle.INVALID;
			}
			BuildingTransportManager transportForSlot = GetTransportForSlot(slot);
			BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
			return transportForSlot.EnqueueRequest(TransportRequestType.DELIVER_TO, transportForSlot.logistics, destinationForSlot, GetNetworkForSlot(slot), slot.product, requestedAmount, this, GetPaymentHandlerForSlot(slot));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int GetRequestedAmount(ManualDestinationSlot slot)
		{
			int vehicleCapacityForNetwork = GetTransportForSlot(slot).GetVehicleCapacityForNetwork(GetNetworkForSlot(slot), slot.product);
			int availableAtOrigin = Mathf.Max(slot.origin.productStorage.Count(slot.product) - slot.minStoredAtSource, 0);
			IProductStorage productStorage = slot.destination.storage;
			int acceptedAmount = productStorage.FreeSpace(slot.product, false, true, building.GetOwner());
			int capLeft = slot.maxAcceptedAtDestination;
			if (capLeft > 0)
			{
				int occupied = productStorage.GetSlots(slot.product) - acceptedAmount;
				capLeft = Mathf.Max(capLeft - occupied, 0);
				acceptedAmount = Math.Min(acceptedAmount, capLeft);
			}
			Contract contract = null;
			if (TryGetContractForSlot(slot, out contract))
			{
				acceptedAmount = Mathf.Min(acceptedAmount, Mathf.Max(0, contract.amount - (contract.delivered + contract.reserved)));
				vehicleCapacityForNetwork = Mathf.Min(vehicleCapacityForNetwork, acceptedAmount);
			}
			if (TryGetEventForSlot(slot, out var dynamicEvent))
			{
				acceptedAmount = Mathf.Min(acceptedAmount, dynamicEvent.NeededProductAmount(slot.product));
			}
			int requestedAmount = Mathf.Min(vehicleCapacityForNetwork, availableAtOrigin);
			requestedAmount = Mathf.Min(requestedAmount, acceptedAmount);
			if (slot.waitTillVehicleFull && requestedAmount < vehicleCapacityForNetwork)
			{
				return 0;
			}
			return requestedAmount;
		}

		/// <summary>
		/// Returns the first active, uncompleted event whose product objective matches the slot's
		/// product and whose target building's logistics is the slot's destination.
		/// </summary>
		private bool TryGetEventForSlot(ManualDestinationSlot slot, out DynamicWorldEvent worldEvent)
		{
			foreach (DynamicWorldEvent activeDynamicEvent in building.buildingOwner.worldEvents.GetActiveDynamicEvents())
			{
				bool matchesProduct = false;
				if (!activeDynamicEvent.completed)
				{
					ProductTargetDynamicEventObjective objective = activeDynamicEvent.GetObjective<ProductTargetDynamicEventObjective>();
					if (objective != null)
					{
						ObjectiveProductTarget target = null;
						matchesProduct = objective.FilterProduct(slot.product, out target);
					}
				}
				if (matchesProduct && activeDynamicEvent.targetBuilding?.logistics == slot.destination)
				{
					worldEvent = activeDynamicEvent;
					return true;
				}
			}
			worldEvent = null;
			return false;
		}

		/// <summary>
		/// A missing contracts agent means no contract; otherwise the lookup uses the product and
		/// the destination's owner.
		/// </summary>
		private bool TryGetContractForSlot(ManualDestinationSlot slot, out Contract contract)
		{
			contract = null;
			IContractsAgent contracts = building.buildingOwner.contracts;
			if (contracts == null)
			{
				return false;
			}
			return contracts.TryGetContract(slot.product, slot.destination.owner, out contract);
		}

		/// <summary>
		/// When the options passed include AUTO_WH, the path registered for each slot is removed.
		/// </summary>
		private void LogisticsOptionsChanging(ILogisticsUser sender, LogisticsUserOptions options)
		{
			if ((options & LogisticsUserOptions.AUTO_WH) == 0)
			{
				return;
			}
			foreach (ManualDestinationSlot slot in slots)
			{
				if (slot.destination)
				{
					BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
					if (destinationForSlot)
					{
						GetTransportForSlot(slot).RemovePath(destinationForSlot, GetNetworkForSlot(slot));
					}
				}
			}
		}

		/// <summary>
		/// Without AUTO_WH the paths come back and the component is enabled. With it, errors are
		/// cleared and the component is disabled, which CanMakeTransportRequests also enforces.
		/// </summary>
		private void LogisticsOptionsChanged(ILogisticsUser sender, LogisticsUserOptions options)
		{
			bool autoWarehouseOff = (options & LogisticsUserOptions.AUTO_WH) == 0;
			if (autoWarehouseOff)
			{
				foreach (ManualDestinationSlot slot in slots)
				{
					if (slot.destination)
					{
						BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
						if (destinationForSlot)
						{
							GetTransportForSlot(slot).AddPath(destinationForSlot, GetNetworkForSlot(slot));
						}
					}
				}
			}
			else
			{
				errors.Clear();
			}
			base.enabled = autoWarehouseOff;
		}

		/// <summary>
		/// A new owner starts with no errors and cleared slots, and the slot list is resized for
		/// that owner.
		/// </summary>
		private void OnOwnershipChanged(IActorOwned sender, IActor oldOwner, IActor newOwner)
		{
			errors.Clear();
			ClearAllSlots();
			UpdateSlots();
		}

		/// <summary>
		/// Subscribed on this transport and on every source's transport, so the slot is looked up
		/// from the handle.
		/// </summary>
		private void OnRequestHandled(BuildingTransportManager sender, TransportRequestHandle request, VehicleDispatchTicketState state)
		{
			CleanUpRequest(request, null);
		}

		/// <summary>
		/// With no slot given and an unknown handle, the request is not this manager's and is
		/// ignored. The dictionary entry is removed first, and the slot list only when that
		/// succeeds.
		/// </summary>
		private void CleanUpRequest(TransportRequestHandle request, ManualDestinationSlot slot)
		{
			if (slot == null && !_requestToSlot.TryGetValue(request, out slot))
			{
				return;
			}
			if (!_requestToSlot.Remove(request))
			{
				Debug.LogError("Invalid Transport Request to Manual Destination Slot mapping.");
			}
			else if (!slot.activeRequests.Remove(request))
			{
				Debug.LogError("Attempted to remove unknown Transport Request from Manual Destination Slot.");
			}
		}

		/// <summary>
		/// Works on a copy, skipping slots no longer listed, so the loop tolerates slots being
		/// removed while product defaults are applied.
		/// </summary>
		private void OnOutgoingProductsUpdated()
		{
			List<ManualDestinationSlot> list = ListPool.Get<ManualDestinationSlot>();
			list.AddRange(_slots);
			foreach (ManualDestinationSlot item in list)
			{
				if (_slots.Contains(item))
				{
					SelectDefaultProductIfNeeded(item);
				}
			}
			ListPool.Return(list);
		}

		/// <summary>
		/// Walks backwards because clearing a destination may remove the slot in infinite mode.
		/// Requests to a destroyed building are only dropped from bookkeeping, not cancelled at the
		/// transport. A slot loses its source when the destroyed building carries a source whose
		/// module owner's logistics is that slot's destination.
		/// </summary>
		private void OnBuildingDestroyed(Building building)
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				ManualDestinationSlot manualDestinationSlot = _slots[i];
				if (manualDestinationSlot.destination == building.logistics)
				{
					for (int j = manualDestinationSlot.activeRequests.Count - 1; j >= 0; j--)
					{
						CleanUpRequest(manualDestinationSlot.activeRequests[j], manualDestinationSlot);
					}
					manualDestinationSlot.destination = null;
				}
				else if (manualDestinationSlot.source)
				{
					ManualDestinationSource component = building.GetComponent<ManualDestinationSource>();
					if (component && component.building.module.moduleOwner && component.building.module.moduleOwner.logistics == manualDestinationSlot.destination)
					{
						manualDestinationSlot.source = null;
					}
				}
			}
		}

		/// <summary>
		/// A handle belongs here if its origin is this building or any registered source.
		/// </summary>
		private bool IsRequestFromHere(TransportRequestHandle handle)
		{
			foreach (ManualDestinationSource source in sources)
			{
				if (source.logistics == handle.origin)
				{
					return true;
				}
			}
			return handle.origin == logistics;
		}

		/// <summary>
		/// No manual requests are made while the AUTO_WH option is set.
		/// </summary>
		protected override bool CanMakeTransportRequests()
		{
			return base.CanMakeTransportRequests() && (logistics.options & LogisticsUserOptions.AUTO_WH) == 0;
		}

		/// <summary>
		/// At most one request per call. A missing priority resolver blocks nothing.
		/// </summary>
		protected override void MakeTransportRequests()
		{
			if (_scheduler.TryGetNextSlot(out var slot) && (!transportPriority || !transportPriority.IsTransportBlocked(slot.product, TransportPriorityResolver.TransportType.MANUAL)))
			{
				TransportRequestHandle transportRequestHandle = MakeRequestForSlot(slot);
				if (transportRequestHandle.IsValidHandle)
				{
					slot.activeRequests.Add(transportRequestHandle);
					_requestToSlot[transportRequestHandle] = slot;
				}
			}
		}

		/// <summary>
		/// The BuildingManager instance is checked because it may already be gone during teardown.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (ManagerBehaviour<BuildingManager>.instance)
			{
				ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed -= OnBuildingDestroyed;
			}
			logistics.optionsChanged -= LogisticsOptionsChanged;
			logistics.optionsChanging -= LogisticsOptionsChanging;
			logistics.onOutgoingUpdated -= OnOutgoingProductsUpdated;
			transport.requestHandled -= OnRequestHandled;
			building.onOwnerChanged -= OnOwnershipChanged;
			foreach (ManualDestinationSource source in sources)
			{
				source.transport.requestHandled -= OnRequestHandled;
			}
		}

		/// <summary>
		/// Awake replaces the serialized _slots with an empty list, and slots are built later by
		/// OnCreated or AfterSavegameLoad.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_slots = new List<ManualDestinationSlot>();
			_scheduler = new ManualDestinationScheduler(this);
			_requestToSlot = new Dictionary<TransportRequestHandle, ManualDestinationSlot>();
			_network = (string.IsNullOrEmpty(networkName) ? ConnectivityNetworks.Road : ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName));
			transport.requestHandled += OnRequestHandled;
			logistics.onOutgoingUpdated += OnOutgoingProductsUpdated;
			logistics.optionsChanging += LogisticsOptionsChanging;
			logistics.optionsChanged += LogisticsOptionsChanged;
			building.onOwnerChanged += OnOwnershipChanged;
			ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;
		}

		/// <summary>
		/// Builds the initial slot set once the building exists.
		/// </summary>
		public void OnCreated(Building building)
		{
			UpdateSlots();
		}

		/// <summary>
		/// Slots whose destination is the target building are never copied, since a building cannot
		/// deliver to itself. Infinite mode wipes the target's slots and appends a copy of each
		/// remaining slot. Finite mode copies the count, resizes the target, then writes slot by
		/// slot at matching indices, clearing the target's slot where the source slot points at the
		/// target.
		/// </summary>
		public void WriteMySettingsTo(object other)
		{
			ManualDestinationManager manualDestinationManager = (ManualDestinationManager)other;
			if (infiniteSlots)
			{
				for (int i = manualDestinationManager.slots.Count - 1; i >= 0; i--)
				{
					manualDestinationManager.RemoveSlot(i);
				}
				for (int j = 0; j < slots.Count; j++)
				{
					ManualDestinationSlot manualDestinationSlot = slots[j];
					if (manualDestinationSlot.destination != manualDestinationManager.logistics)
					{
						ManualDestinationSlot slot = manualDestinationManager.AddNewSlot();
						manualDestinationSlot.WriteMySettingsTo(slot);
					}
				}
				return;
			}
			manualDestinationManager._slotCount = _slotCount;
			manualDestinationManager.UpdateSlots();
			for (int i = slots.Count - 1; i >= 0; i--)
			{
				ManualDestinationSlot manualDestinationSlot = slots[i];
				ManualDestinationSlot slot = manualDestinationManager.slots[i];
				if (manualDestinationSlot.destination == manualDestinationManager.logistics)
				{
					slot.Clear();
				}
				else
				{
					manualDestinationSlot.WriteMySettingsTo(slot);
				}
			}
		}

		/// <summary>
		/// Only on a savegame load does this register paths for slots with a valid destination and
		/// product; otherwise it returns at once.
		/// </summary>
		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (!isLoadedFromSavegame)
			{
				return;
			}
			foreach (ManualDestinationSlot slot in slots)
			{
				if (slot.hasValidDestinationAndProduct)
				{
					GetTransportForSlot(slot).AddPath(GetDestinationForSlot(slot), GetNetworkForSlot(slot));
				}
			}
		}

		/// <summary>
		/// Returns false as soon as an unpaused slot for the product targets a destination
		/// accepting unlimited amounts, or one holding less than the slot's cap. With a cap of 0
		/// the count is never below it, so such a slot counts as satisfied.
		/// </summary>
		public bool AllConsumersSatisfied(ProductDefinition product)
		{
			foreach (ManualDestinationSlot slot in slots)
			{
				if (slot.hasValidDestinationAndProduct && slot.product == product && !slot.paused)
				{
					if (slot.destinationAcceptsInfiniteAmount)
					{
						return false;
					}
					if (slot.destination.productStorage.Count(product) < slot.maxAcceptedAtDestination)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Every handle this manager enqueued must be in the map, so a miss throws instead of
		/// returning false.
		/// </summary>
		public bool ValidateRequest(TransportRequestHandle request)
		{
			if (!_requestToSlot.TryGetValue(request, out var value))
			{
				throw new InvalidOperationException("Invalid Transport Request to Manual Destination Slot mapping.");
			}
			return ValidateRequestForSlot(request, value);
		}

		/// <summary>
		/// Hooks request-handled events for sources already registered when the world becomes
		/// ready.
		/// </summary>
		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (ManualDestinationSource source in sources)
			{
				source.transport.requestHandled += OnRequestHandled;
			}
		}
	}
}

/*
 * Gives a building module a storage that is really its module owner's storage. Once connected,
 * every query, put, pull and reservation is forwarded to the owner, and the four events are
 * relayed by subscribing their handlers directly on the owner's events. Connection happens in
 * Initialize, which is triggered by either the world-ready or the built callback and takes effect
 * once, only when the module has an owner. Until then, forwarded calls return 0, false, null or
 * EMPTY, and event handlers are only kept locally so Initialize can attach them later.
 */
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ModuleSharedProductStorage : BuildingBehaviour, IProductStorage, IWorldReadyListener, IBuildingBuiltCallbackReceiver
	{
		/// <summary>
		/// Null until Initialize finds a module owner; every forwarding member except the
		/// enumerators checks it.
		/// </summary>
		private IProductStorage _ownerProductStorage;

		private void Initialize()
		{
			// Both callbacks may fire, so an existing connection turns the second call into a
			// no-op. Without an owner the storage stays unconnected, and a later callback can try
			// again.
			if (_ownerProductStorage != null || !building.module.moduleOwner)
				return;

			_ownerProductStorage = building.module.moduleOwner.storage;

			// These lines subscribe this object's event delegates as they are at this moment.
			// Handlers added to this object later are passed on by the event accessors.
			_ownerProductStorage.onPull += _onPull;
			_ownerProductStorage.onPut += _onPut;
			_ownerProductStorage.onReserved += _onReserved;
			_ownerProductStorage.onReservationReleased += _onReservationReleased;
		}

		void OnDestroy()
		{
			if (_ownerProductStorage != null)
			{
				// Each handler is removed separately because Initialize attached the combined
				// delegate as a whole, while later handlers were attached one by one. Removing
				// entry by entry covers both cases.
				if (_onPull != null) foreach (StorageEvent d in _onPull.GetInvocationList()) _ownerProductStorage.onPull -= d;
				if (_onPut != null) foreach (StorageEvent d in _onPut.GetInvocationList()) _ownerProductStorage.onPut -= d;
				if (_onReserved != null) foreach (ReservationEvent d in _onReserved.GetInvocationList()) _ownerProductStorage.onReserved -= d;
				if (_onReservationReleased != null) foreach (ReservationEvent d in _onReservationReleased.GetInvocationList()) _ownerProductStorage.onReservationReleased -= d;
			}
		}

	    IEnumerator IEnumerable.GetEnumerator()
	    {
		    // Unlike the other members there is no null check here, so enumeration needs
		    // Initialize to have connected an owner first.
		    return _ownerProductStorage.GetEnumerator();
	    }

	    public IEnumerator<Product> GetEnumerator()
		{
			return _ownerProductStorage.GetEnumerator();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame) => Initialize();

        public void OnBuilt(Building building) => Initialize();

        public int occupiedSlots => _ownerProductStorage?.occupiedSlots ?? 0;

	    public int freeSlots => _ownerProductStorage?.freeSlots ?? 0;

	    /// <summary>
	    /// An unconnected storage reports not empty, along with zero occupied and zero free slots.
	    /// </summary>
	    public bool isEmpty => _ownerProductStorage?.isEmpty ?? false;

		/// <summary>
		/// Local copies of the subscribed handlers, kept so they can be attached to the owner in
		/// Initialize and detached in OnDestroy.
		/// </summary>
		private StorageEvent _onPull;
		private StorageEvent _onPut;
		private ReservationEvent _onReserved;
		private ReservationEvent _onReservationReleased;

		public event StorageEvent onPull
		{
			// The handler is stored locally and, once connected, also added directly to the
			// owner's event, so the owner raises it itself.
			add { _onPull += value; if (_ownerProductStorage != null) _ownerProductStorage.onPull += value; }
			remove { _onPull -= value; if (_ownerProductStorage != null) _ownerProductStorage.onPull -= value; }
		}
		public event StorageEvent onPut
		{
			add { _onPut += value; if (_ownerProductStorage != null) _ownerProductStorage.onPut += value; }
			remove { _onPut -= value; if (_ownerProductStorage != null) _ownerProductStorage.onPut -= value; }
		}
		public event ReservationEvent onReserved
		{
			add { _onReserved += value; if (_ownerProductStorage != null) _ownerProductStorage.onReserved += value; }
			remove { _onReserved -= value; if (_ownerProductStorage != null) _ownerProductStorage.onReserved -= value; }
		}
		public event ReservationEvent onReservationReleased
		{
			add { _onReservationReleased += value; if (_ownerProductStorage != null) _ownerProductStorage.onReservationReleased += value; }
			remove { _onReservationReleased -= value; if (_ownerProductStorage != null) _ownerProductStorage.onReservationReleased -= value; }
		}
		
		public bool TryGetDefaultMaxAcceptedTo(ProductDefinition product, out int maxAccepted)
        {
			maxAccepted = 0;
			// Default max-accepted values are not forwarded; this storage never offers one.
			return false;
		}
        public bool TryGetDefaultMaxAcceptedFrom(ProductDefinition product, out int maxAccepted)
        {
	        maxAccepted = 0;
	        return false;
        }

        public int GetSlots(ProductDefinition definition = null) => _ownerProductStorage?.GetSlots(definition) ?? 0;

        public bool CanTake(ProductDefinition definition, int amount) => _ownerProductStorage?.CanTake(definition, amount) ?? false;

        public int Put(ProductDefinition definition, int amount, IActor putter = null) => _ownerProductStorage?.Put(definition, amount, putter) ?? 0;

        public int Put(StorageReservationHandle reservation) => _ownerProductStorage?.Put(reservation) ?? 0;

        public int Pull(ProductDefinition definition, int amount, IActor puller = null) => _ownerProductStorage?.Pull(definition, amount, puller) ?? 0;

        public int Pull(StorageReservationHandle reservation) => _ownerProductStorage?.Pull(reservation) ?? 0;

        public int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null) => _ownerProductStorage?.FreeSpace(definition, ignorePutReservations, ignorePullReservations, reserver) ?? 0;

        public int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false) => _ownerProductStorage?.Count(definition, ignorePutReservations, ignorePullReservations) ?? 0;

        public int Count(ProductDefinition definition = null) => _ownerProductStorage?.Count(definition) ?? 0;

        public void Clear(ProductDefinition product = null) => _ownerProductStorage?.Clear(product);

        public bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            if (_ownerProductStorage != null)
                return _ownerProductStorage.Reserve(product, amount, type, actor, out reservation);

            // Without an owner, the out handle is EMPTY and false is returned, matching the other
            // unconnected defaults.
            reservation = StorageReservationHandle.EMPTY;
            return false;
        }

        public bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null) => _ownerProductStorage?.CanReserve(product, amount, type, reserver) ?? false;

        public void ReleaseReservations(StorageReservationType type) => _ownerProductStorage?.ReleaseReservations(type);

        public void ReleaseReservation(StorageReservationHandle reservation) => _ownerProductStorage?.ReleaseReservation(reservation);

        public bool HasReservation(StorageReservationHandle storageReservation) => _ownerProductStorage?.HasReservation(storageReservation) ?? false;

        /// <summary>
        /// Returns null rather than the passed list when unconnected.
        /// </summary>
        public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst) => _ownerProductStorage?.WriteAvailableProducts(lst);

        public void SetMaxAccepted(ProductDefinition product, int value)
        {
            _ownerProductStorage?.SetMaxAccepted(product, value);
        }

        public int GetMaxAccepted(ProductDefinition product)
        {
            return _ownerProductStorage?.GetMaxAccepted(product) ?? 0;
        }

        public void ClearMaxAccepted() => _ownerProductStorage?.ClearMaxAccepted();
    }
}

/*
 * Acts as a storage with unlimited capacity that holds every product. Awake creates one Product
 * per ProductDefinition in the game data with int.MaxValue as the amount, and every put, pull and
 * reservation succeeds in full. No amounts or reservations are tracked; the calls only raise the
 * matching events and hand consumed reservation handles back to the pool manager. The only
 * persisted state is the per-product max-accepted table, keyed by asset id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class InfiniteStorage : BuildingBehaviour, IProductStorage
	{
		/// <summary>
		/// Returned as the result of both TryGetDefaultMaxAccepted methods, deciding whether the
		/// two default values below apply.
		/// </summary>
		[SerializeField]
		[Tooltip("Should manual destination that set to this storage or from this storage override the default max accepted of the destination.")]
		private bool _overrideDefaultMaxAcceptedFromAndTo;
        [SerializeField]
		[Tooltip("Default max accepted if destination is this storage.")]
		private int	 _defaultMaxAcceptedTo;
        [SerializeField]
		[Tooltip("Default max accepted if source is this storage.")]
		private int  _defaultMaxAcceptedFrom;

		/// <summary>
		/// Maps product asset ids to the values set through SetMaxAccepted and is saved with the
		/// savegame.
		/// </summary>
		[SavegameSerialized]
		public MaxAcceptedDictionary _maxAccepted = new MaxAcceptedDictionary();

		List<Product> _products = new List<Product>();

		public List<Product>.Enumerator GetEnumerator()
		{
			return _products.GetEnumerator();
		}

		void Awake()
		{
			foreach (ProductDefinition prod in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				// Products are created once here and never change, so enumeration always yields
				// the full product list.
				_products.Add(Product.Create(prod, int.MaxValue));
			}
		}
		
	    IEnumerator IEnumerable.GetEnumerator()
	    {
		    return GetEnumerator();
	    }

	    IEnumerator<Product> IEnumerable<Product>.GetEnumerator()
	    {
		    return GetEnumerator();
	    }

	    public int occupiedSlots => 0;

	    public int freeSlots => int.MaxValue;

	    public bool isEmpty => false;

		public event StorageEvent onPull;
		public event StorageEvent onPut;
		public event ReservationEvent onReserved;
		public event ReservationEvent onReservationReleased;

		public int GetSlots(ProductDefinition definition = null) => int.MaxValue;

		public bool CanTake(ProductDefinition definition, int amount) => true;

        /// <summary>
        /// The full reserved amount is reported as put. A valid handle is returned to the pool
        /// manager after the put event has fired.
        /// </summary>
        public int Put(StorageReservationHandle reservation)
		{
			int putted = Put(reservation.definition, reservation.amount, reservation.reserver);
			if (reservation.isValidHandle)
				ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
			return putted;
		}

        public int Put(ProductDefinition definition, int amount, IActor putter = null)
        {
            onPut?.Invoke(definition, amount, putter);
            return amount;
        }

        public int Pull(StorageReservationHandle reservation)
		{
			int pulled = Pull(reservation.definition, reservation.amount, reservation.reserver);
			if (reservation.isValidHandle)
				ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
			return pulled;
		}

        public int Pull(ProductDefinition definition, int amount, IActor puller = null)
        {
            onPull?.Invoke(definition, amount, puller);
            return amount;
        }

		public int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null) => int.MaxValue;
		
		public int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false) => int.MaxValue;

	    public void ReleaseReservations(StorageReservationType type) { }

		public bool HasReservation(StorageReservationHandle storageReservation) => storageReservation.storage.Equals(this);

		public void Clear(ProductDefinition product = null) { }

		/// <summary>
		/// Always succeeds. A pooled handle is taken and initialized, but the reservation is not
		/// counted anywhere, and HasReservation accepts any handle whose storage is this object.
		/// </summary>
		public bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
		{
			reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
			reservation.Initialize(amount, product, this, type, actor);

			onReserved?.Invoke(reservation);
			return true;
		}

		public bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null) => true;

        public void ReleaseReservation(StorageReservationHandle reservation)
		{
			// The handle is only flagged as handled and announced; no counter needs adjusting
			// because none is kept.
			reservation.wasHandled = true;
			onReservationReleased?.Invoke(reservation);
		}

        public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
        {
            ListPool<ProductDefinition>.GetIfNull(ref lst);
            foreach (var product in _products)
            {
                lst.Add(product.definition);
            }

            return lst;
        }

        public void SetMaxAccepted(ProductDefinition product, int value)
        {
            if (product == null) return;
            _maxAccepted[product.AssetId] = value;
        }

        public int GetMaxAccepted(ProductDefinition product)
        {
            // A null product, or one never set through SetMaxAccepted, yields 0.
            if (product == null || !_maxAccepted.TryGetValue(product.AssetId, out var val)) return 0;
            return val;
        }

        public void ClearMaxAccepted() => _maxAccepted.Clear();

        public bool TryGetDefaultMaxAcceptedTo(ProductDefinition product, out int maxAccepted)
        {
			// The out value is always the configured default; the boolean result alone tells
			// whether it applies.
			maxAccepted = _defaultMaxAcceptedTo;
			return _overrideDefaultMaxAcceptedFromAndTo;
        }

        public bool TryGetDefaultMaxAcceptedFrom(ProductDefinition product, out int maxAccepted)
        {
	        maxAccepted = _defaultMaxAcceptedFrom;
	        return _overrideDefaultMaxAcceptedFromAndTo;
        }

        /// <summary>
        /// Forwards with put reservations ignored and pull reservations counted, which here also
        /// gives int.MaxValue.
        /// </summary>
        public int Count(ProductDefinition definition = null) => Count(definition, true, false);
	} 
}

/*
 * Keeps a building's product stock, in which each product has its own capacity of slots units,
 * along with counts of pending put and pull reservations. Each product's StorageData entry, keyed
 * by AssetId, holds stored units plus reserved puts and pulls; an entry is created on demand and
 * removed once it reports isEmpty. Reserve takes a pooled reservation handle and raises the
 * matching counter. The reservation is later either settled by Put or Pull with that handle, which
 * moves units and lowers the counter, or dropped by ReleaseReservation. Stock, per-product limits
 * and handles are saved, and AfterSavegameLoad rebuilds the counters from the saved handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ProductSpecificProductStorage : MonoBehaviour, IProductStorage, IEnumerable<Product>, IBuildingCreatedCallbackReceiver
    {
        [SavegameSerialized]
        private StorageSavegameDictionary _storage = new StorageSavegameDictionary();

        /// <summary>
        /// Per-product limits keyed by AssetId. SetMaxAccepted clamps them to slots, and
        /// GetMaxAccepted returns 0 for a product without an entry.
        /// </summary>
        [SavegameSerialized]
        private MaxAcceptedDictionary _maxAcceptedMap = new MaxAcceptedDictionary();

        private IActorOwned _actorOwned;

        private ILogisticsUser _logistics;

        private IWarehouseClient _whClient;

        /// <summary>
        /// Live reservation handles. A handle must be in this set for Put, Pull or
        /// ReleaseReservation with it to have any effect.
        /// </summary>
        [SavegameSerialized]
        private ReservationsSavegameHashset _reservations = new ReservationsSavegameHashset();

        private Building _building;

        /// <summary>
        /// Capacity per product, not shared across products: each product may hold up to slots
        /// units.
        /// </summary>
        public int slots;

        /// <summary>
        /// Resolves to the single-argument Count, which sums stored units minus pending pulls over
        /// all products.
        /// </summary>
        public int occupiedSlots => Count(null);

        /// <summary>
        /// The smallest per-product free space, never above slots.
        /// </summary>
        public int freeSlots => FreeSpace();

        public bool isEmpty => _storage.Count == 0;

        public event StorageEvent onPull;

        public event StorageEvent onPut;

        public event ReservationEvent onReserved;

        public event ReservationEvent onReservationReleased;

        /// <summary>
        /// No default limits exist in this storage; both TryGetDefault methods report none.
        /// </summary>
        public bool TryGetDefaultMaxAcceptedTo(ProductDefinition product, out int maxAccepted)
        {
            maxAccepted = 0;
            return false;
        }

        public bool TryGetDefaultMaxAcceptedFrom(ProductDefinition product, out int maxAccepted)
        {
            maxAccepted = 0;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMaxAccepted(ProductDefinition product)
        {
            return GetMaxAcceptedHelper(product.AssetId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetMaxAcceptedHelper(int productInstanceId)
        {
            return _maxAcceptedMap.GetSafe(productInstanceId, 0);
        }

        /// <summary>
        /// A negative value means no limit and is stored as slots; anything above slots is clamped
        /// to slots.
        /// </summary>
        public void SetMaxAccepted(ProductDefinition product, int value)
        {
            if (value < 0)
            {
                value = slots;
            }

            _maxAcceptedMap[product.AssetId] = Mathf.Min(value, slots);
        }

        public void ClearMaxAccepted()
        {
            _maxAcceptedMap.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
        {
            if ((object)definition == null)
            {
                int smallest = int.MaxValue;
                foreach (KeyValuePair<int, StorageData> item in _storage)
                {
                    smallest = Mathf.Min(smallest, FreeSpaceHelper(item.Key, ignorePutReservations, ignorePullReservations));
                    if (smallest == 0)
                    {
                        return 0;
                    }
                }
                return Mathf.Min(smallest, slots);
            }
            return FreeSpaceHelper(definition.AssetId, ignorePutReservations, ignorePullReservations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int FreeSpaceHelper(int productInstanceId, bool ignorePutReservations = false, bool ignorePullReservations = true)
        {
            return Mathf.Max(0, slots - CountHelper(productInstanceId, ignorePutReservations, ignorePullReservations));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSlots(ProductDefinition definition = null)
        {
            return slots;
        }

        /// <summary>
        /// Compares against stock net of pending pulls, so units already promised to a puller count
        /// as unavailable.
        /// </summary>
        public bool CanTake(ProductDefinition definition, int amount)
        {
            return Count(definition) >= amount;
        }

        /// <summary>
        /// The flags choose what is counted; by default it is stored units minus pending pulls,
        /// ignoring pending puts. A null product sums this over every product.
        /// </summary>
        public int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            if (definition == null)
            {
                int total = 0;
                foreach (KeyValuePair<int, StorageData> item in _storage)
                {
                    total += CountHelper(item.Key, ignorePutReservations, ignorePullReservations);
                }
                return total;
            }
            return CountHelper(definition.AssetId, ignorePutReservations, ignorePullReservations);
        }

        /// <summary>
        /// Single-argument form. It reads stored minus pending pulls directly and falls back to the
        /// three-argument form for a null product.
        /// </summary>
        public int Count(ProductDefinition definition = null)
        {
            if ((object)definition == null)
            {
                return Count(definition, true, false);
            }
            if (_storage.TryGetValue(definition.AssetId, out var value))
            {
                return value.storage - value.pulls;
            }
            return 0;
        }

        /// <summary>
        /// Example: 8 stored, 2 puts and 3 pulls give 5 with the defaults, and 7 when puts are
        /// included.
        /// </summary>
        private int CountHelper(int productInstanceId, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            if (_storage.TryGetValue(productInstanceId, out var value))
            {
                int count = value.storage;
                if (!ignorePutReservations)
                {
                    count += value.puts;
                }
                if (!ignorePullReservations)
                {
                    count -= value.pulls;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Stores at most slots minus what is already stored, so a full product stores 0. It
        /// returns the amount actually stored, while onPut reports the requested amount.
        /// </summary>
        public virtual int Put(ProductDefinition definition, int amount, IActor putter = null)
        {
            StorageData safe = _storage.GetSafe(definition.AssetId);
            int stored = Mathf.Min(slots - safe.storage, amount);
            safe.storage += stored;
            if (safe.storage > slots)
            {
                Debug.LogError($"Storage overflow found in {this}");
            }
            this.onPut?.Invoke(definition, amount, putter);
            return stored;
        }

        /// <summary>
        /// Settles a put reservation and returns 0 unless this storage still holds the handle.
        /// Stored units are capped like the plain Put, the put counter drops by the full reserved
        /// amount (floored at 0), and the handle goes back to the pool before listeners hear of the
        /// release.
        /// </summary>
        public virtual int Put(StorageReservationHandle reservation)
        {
            if (_reservations.Remove(reservation))
            {
                if (!_storage.TryGetValue(reservation.definition.AssetId, out var value))
                {
                    Debug.Log("Releasing reservation for a missing product");
                    value = new StorageData();
                    _storage.Add(reservation.definition.AssetId, value);
                }
                int stored = Mathf.Min(slots - value.storage, reservation.amount);
                value.storage += stored;
                if (value.storage > slots)
                {
                    Debug.LogError($"Storage overflow found in {this}");
                }
                this.onPut?.Invoke(reservation.definition, reservation.amount, reservation.reserver);
                value.puts -= reservation.amount;
                if (value.puts < 0)
                {
                    Debug.LogError($"Put reservations underflow found in {this}");
                    value.puts = 0;
                }
                reservation.onReleased -= ReleaseReservation;
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
                this.onReservationReleased?.Invoke(reservation);
                return stored;
            }
            return 0;
        }

        /// <summary>
        /// Removes up to the stored amount, ignoring pending pulls, and drops the entry once it is
        /// empty. A product with no entry returns 0 without raising onPull.
        /// </summary>
        public virtual int Pull(ProductDefinition definition, int amount, IActor puller = null)
        {
            if (_storage.TryGetValue(definition.AssetId, out var value))
            {
                int capped = Mathf.Min(value.storage, amount);
                // Flooring at 0 keeps a negative request from adding units.
                int pulled = Mathf.Max(0, capped);
                value.storage -= pulled;
                if (value.isEmpty)
                {
                    _storage.Remove(definition.AssetId);
                }
                this.onPull?.Invoke(definition, amount, puller);
                return pulled;
            }
            return 0;
        }

        /// <summary>
        /// Settles a pull reservation the same way Put settles a put. Units taken are capped at
        /// what is stored, while the pull counter drops by the whole reserved amount.
        /// </summary>
        public virtual int Pull(StorageReservationHandle reservation)
        {
            if (_reservations.Remove(reservation))
            {
                if (!_storage.TryGetValue(reservation.definition.AssetId, out var value))
                {
                    Debug.Log("Releasing reservation for a missing product");
                    value = new StorageData();
                    _storage.Add(reservation.definition.AssetId, value);
                }
                // Example: with 4 stored, a reservation of 6 pulls 4 and still clears 6 from the
                // pull counter.
                int capped = Mathf.Min(value.storage, reservation.amount);
                int pulled = Mathf.Max(0, capped);
                value.storage -= pulled;
                value.pulls -= reservation.amount;
                if (value.pulls < 0)
                {
                    Debug.LogError($"Pull reservations underflow found in {this}");
                    value.pulls = 0;
                }
                if (value.isEmpty)
                {
                    _storage.Remove(reservation.definition.AssetId);
                }
                this.onPull?.Invoke(reservation.definition, reservation.amount, reservation.reserver);
                reservation.onReleased -= ReleaseReservation;
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
                this.onReservationReleased?.Invoke(reservation);
                return pulled;
            }
            return 0;
        }

        /// <summary>
        /// With no product, every stored amount is zeroed and all pull reservations are released.
        /// Entries left empty are collected first and removed afterwards, because the dictionary
        /// cannot change while it is being enumerated.
        /// </summary>
        public void Clear(ProductDefinition product = null)
        {
            if (product == null)
            {
                foreach (KeyValuePair<int, StorageData> item in _storage)
                {
                    item.Value.storage = 0;
                }
                ReleaseReservations(StorageReservationType.PULL);
                List<int> list = ListPool<int>.Get();
                foreach (KeyValuePair<int, StorageData> item in _storage)
                {
                    if (item.Value.isEmpty)
                    {
                        list.Add(item.Key);
                    }
                }
                foreach (int key in list)
                {
                    _storage.Remove(key);
                }
                ListPool<int>.Return(list);
                return;
            }
            // For one product, only that product's pull reservations are returned to the pool.
            // They are gathered into a separate list first in case returning them alters the set
            // being enumerated.
            StorageData safe = _storage.GetSafe(product.AssetId);
            safe.storage = 0;
            List<StorageReservationHandle> pullReservations = ListPool<StorageReservationHandle>.Get();
            foreach (StorageReservationHandle reservation in _reservations)
            {
                if (reservation.definition == product && reservation.type == StorageReservationType.PULL)
                {
                    pullReservations.Add(reservation);
                }
            }
            for (int i = 0; i < pullReservations.Count; i++)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(pullReservations[i]);
            }
            ListPool<StorageReservationHandle>.Return(pullReservations);
            if (safe.isEmpty)
            {
                _storage.Remove(product.AssetId);
            }
        }

        /// <summary>
        /// Does nothing when CanReserve refuses. On success, a pooled handle is initialised and
        /// remembered, and its amount is added to the put or pull counter chosen by the type's
        /// numeric value.
        /// </summary>
        public virtual bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            reservation = StorageReservationHandle.EMPTY;
            if (CanReserve(product, amount, type, actor))
            {
                reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
                reservation.Initialize(amount, product, this, type, actor);
                _reservations.Add(reservation);
                _storage.GetSafe(product.AssetId).data[(int)type] += amount;
                this.onReserved?.Invoke(reservation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A product with no entry is treated as empty. Pulls are limited by stock not already
        /// promised, and puts by slots minus stored units and pending puts; with slots 10, 6 stored
        /// and 3 puts pending, a put of 1 is allowed.
        /// </summary>
        public bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
        {
            if (!_storage.TryGetValue(product.AssetId, out StorageData safe))
            {
                safe = new StorageData();
            }
            switch (type)
            {
                case StorageReservationType.PULL:
                    return safe.storage - safe.pulls >= amount;
                case StorageReservationType.PUT:
                    return slots - (safe.storage + safe.puts) >= amount;
                default:
                    // Any reservation type other than PULL or PUT is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public virtual void ReleaseReservations(StorageReservationType type)
        {
            List<StorageReservationHandle> list = ListPool<StorageReservationHandle>.Get();
            // Matching handles are copied out before each is returned to the pool, so the loop
            // does not iterate _reservations itself.
            list = _reservations.Where((StorageReservationHandle sr) => sr.type == type).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(list[i]);
            }
            ListPool<StorageReservationHandle>.Return(list);
        }

        /// <summary>
        /// Undoes a reservation without moving any units. It first rejects, with a log, handles
        /// this storage does not hold and handles that are invalid or already handled.
        /// </summary>
        public virtual void ReleaseReservation(StorageReservationHandle reservation)
        {
            if (!_reservations.Remove(reservation))
            {
                Debug.LogError($"Tried to release a wrong reservation: {reservation} at {this}");
                return;
            }
            if (!reservation.isValidHandle || reservation.wasHandled)
            {
                Debug.LogError($"Trying to release a handled reservation: {reservation}");
                return;
            }
            StorageData safe = _storage.GetSafe(reservation.definition.AssetId);
            int reserved = safe.data[(int)reservation.type];
            if (reserved < reservation.amount)
            {
                Debug.LogError($"Trying to release more than we have reserved in {this}, reservation: {reservation}");
            }
            // Lowers the matching counter, floored at 0. Marking the handle handled makes a second
            // release of it log and stop.
            safe.data[(int)reservation.type] = Mathf.Max(0, reserved - reservation.amount);
            if (safe.isEmpty)
            {
                _storage.Remove(reservation.definition.AssetId);
            }
            reservation.wasHandled = true;
            this.onReservationReleased?.Invoke(reservation);
        }

        public virtual bool HasReservation(StorageReservationHandle storageReservation)
        {
            return _reservations.Contains(storageReservation);
        }

        /// <summary>
        /// Appends each product with stored units to lst, resolving AssetIds through GameData;
        /// products present only through reservations are skipped.
        /// </summary>
        public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
        {
            foreach (KeyValuePair<int, StorageData> item in _storage)
            {
                if (item.Value.storage > 0)
                {
                    lst.Add(GameData.instance.GetAsset<ProductDefinition>(item.Key));
                }
            }
            return lst;
        }

        /// <summary>
        /// Yields raw stored quantities, not net of reservations.
        /// </summary>
        public IEnumerator<Product> GetEnumerator()
        {
            foreach (KeyValuePair<int, StorageData> item in _storage)
            {
                if (item.Value.storage > 0)
                {
                    ProductDefinition asset = GameData.instance.GetAsset<ProductDefinition>(item.Key);
                    yield return Product.Create(asset, item.Value.storage);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// When created before the world is ready, the storage waits for the tech tree manager to
        /// initialise before checking loaded stock.
        /// </summary>
        public void OnCreated(Building building)
        {
            if (!ManagerBehaviour<World>.instance.isWorldReady)
            {
                ManagerBehaviour<TechTreeManager>.instance.initialized += OnTechTreeManagerInitialized;
            }
        }

        /// <summary>
        /// Unsubscribes first so this runs once. On a loaded save, any stored amount above slots is
        /// logged and clamped down to slots.
        /// </summary>
        private void OnTechTreeManagerInitialized(TechTreeManager techTreeManager, bool isLoadedFromSavegame)
        {
            ManagerBehaviour<TechTreeManager>.instance.initialized -= OnTechTreeManagerInitialized;
            if (!isLoadedFromSavegame)
            {
                return;
            }

            foreach (KeyValuePair<int, StorageData> item in _storage)
            {
                if (item.Value.storage > slots)
                {
                    Debug.LogError("Storage overflow found in '" + _building.buildingName + "'!");
                    item.Value.storage = slots;
                }
            }
        }

        /// <summary>
        /// Caches sibling components; _building supplies the name for the overflow message.
        /// </summary>
        private void Awake()
        {
            _actorOwned = GetComponent<IActorOwned>();
            _logistics = GetComponent<ILogisticsUser>();
            _whClient = GetComponent<IWarehouseClient>();
            _building = GetComponent<Building>();
        }

        /// <summary>
        /// Reservation counters are rebuilt after load. Invalid handles are dropped, both counters
        /// are zeroed for every product, then the surviving handles are summed back in, so two pull
        /// handles of 2 and 3 give a pull count of 5.
        /// </summary>
        public virtual void AfterSavegameLoad()
        {
            if (_reservations.RemoveWhere((StorageReservationHandle res) => !res.isValidHandle) > 0)
            {
                Debug.LogError($"Removing invalid reservations from {this}");
            }
            foreach (KeyValuePair<int, StorageData> item in _storage)
            {
                item.Value.pulls = 0;
                item.Value.puts = 0;
            }
            foreach (StorageReservationHandle reservation in _reservations)
            {
                _storage.GetSafe(reservation.definition.AssetId).data[(int)reservation.type] += reservation.amount;
            }
        }
    }
}

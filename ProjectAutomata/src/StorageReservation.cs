/*
 * Represents reservations of product amounts on storages as pooled entities.
 * StorageReservationManager hands them out and identifies each one by a 64-bit id wrapped in
 * StorageReservationHandle. Initialize subscribes the storage's ReleaseReservation to onReleased.
 * Release fires that callback once with the reservation's handle and marks it handled. Returning
 * an entity to the pool releases it and then clears it. Because event subscriptions are not saved,
 * the manager re-subscribes each live reservation after a savegame load.
 */
using UnityEngine;
using System;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class StorageReservation
    {
        [SavegameSerialized]
        public StorageReservationType type;
        [SavegameSerialized]
        public IProductStorage storage;
        [SavegameSerialized]
        public ProductDefinition definition;
        [SavegameSerialized]
        public int amount;
        [SavegameSerialized]
        public bool wasHandled;
        [SavegameSerialized]
        public IActor reserver;

        /// <summary>
        /// Valid only while unhandled, attached to a storage, and still held by that storage under
        /// this reservation's handle.
        /// </summary>
        public bool isValid => !wasHandled && storage != null && storage.HasReservation(ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle(this));

        public event Action<StorageReservationHandle> onReleased;


        /// <summary>
        /// Wipes all fields and drops every onReleased subscriber, so the next Initialize starts
        /// with only the new storage subscribed.
        /// </summary>
        public void Clear()
        {
            wasHandled = false;
            amount = 0;
            reserver = null;
            storage = null;
            definition = null;
            onReleased = null;
        }

        /// <summary>
        /// Logs when the entity still has a storage, is unhandled, and the incoming amount is
        /// positive. It then overwrites everything and adds the new storage's ReleaseReservation to
        /// onReleased, which Clear should have emptied beforehand.
        /// </summary>
        public void Initialize(int amount, ProductDefinition product, IProductStorage productStorage,
            StorageReservationType type, IActor reserver)
        {
            if (!wasHandled && storage != null && amount > 0)
            {
                Debug.LogError("Reusing unhandled reservation");
            }

            wasHandled = false;
            this.amount = amount;
            this.reserver = reserver;
            this.type = type;
            this.storage = productStorage;
            this.definition = product;

            onReleased += productStorage.ReleaseReservation;
        }
        
        /// <summary>
        /// Repeated calls do nothing, because wasHandled is set after the first one. An entity that
        /// was never initialised, so has no storage, is skipped as well. The handle is looked up
        /// from the manager so the storage receives the same id it recorded.
        /// </summary>
        public void Release()
        {
            if (wasHandled || storage == null)
            {
                return;
            }
            
            var handle = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle(this);
            onReleased?.Invoke(handle);
            wasHandled = true;
        }

        /// <summary>
        /// Restores the storage subscription that saving did not keep. A loaded entity that is
        /// already handled or has no storage is only logged.
        /// </summary>
        public void AfterSavegameLoad()
        {
            if (storage == null || wasHandled)
            {
                Debug.LogError("Keeping released reservation outside pool");
                return;
            }
            
            onReleased += storage.ReleaseReservation;
        }

        public override string ToString()
        {
            return $"STORAGE RESERVATION {type} - {storage} - {definition} - {amount}";
        }
    }

    /// <summary>
    /// A copyable reference to a pooled reservation. Only the id is saved, and equality and hashing
    /// use the id alone. The entity is looked up through the manager on first use and cached in
    /// _cache. Every forwarding property needs the manager to still hold that entity.
    /// </summary>
    [SavegameSpecialSerialized]
    public struct StorageReservationHandle : IEquatable<StorageReservationHandle>
    {
        /// <summary>
        /// Built from the manager's INVALID_ID; SingleProductStorage.Reserve returns it on failure.
        /// </summary>
        public static StorageReservationHandle EMPTY = new StorageReservationHandle(SequentialPooledEntityManager<StorageReservationHandle, StorageReservation>.INVALID_ID);

        [SavegameSerialized]
        private ulong _id;
        [NonSerialized]
        private StorageReservation _cache;

        public ulong id => _id;
        private StorageReservation _reservation
        {
            get
            {
                if (_cache == null)
                {
                    _cache = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetEntity(this);
                }

                return _cache;
            }
        }
        /// <summary>
        /// False when no manager instance exists or the manager no longer has this id.
        /// </summary>
        public bool isValidHandle => ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance?.HasEntity(this) ?? false;


        public StorageReservationHandle(ulong id, StorageReservation entity)
        {
            _id = id;
            _cache = entity;
        }

        public StorageReservationHandle(ulong id)
        {
            _id = id;
            _cache = null;
        }

        /// <summary>
        /// Forwards subscriptions to the underlying reservation's onReleased event.
        /// </summary>
        public event Action<StorageReservationHandle> onReleased
        {
            add => _reservation.onReleased += value;
            remove => _reservation.onReleased -= value;
        }
        public StorageReservationType type => _reservation.type;
        public IProductStorage storage => _reservation.storage;
        public ProductDefinition definition => _reservation.definition;
        public int amount => _reservation.amount;
        public bool wasHandled { get => _reservation.wasHandled; set => _reservation.wasHandled = value; }
        public IActor reserver => _reservation.reserver;
        public bool isValidReservation => !_reservation.wasHandled && _reservation.storage != null && _reservation.storage.HasReservation(this);

        public void Initialize(int amount, ProductDefinition product, IProductStorage productStorage,
            StorageReservationType type, IActor reserver)
        {
            _reservation.Initialize(amount, product, productStorage, type, reserver);
        }

        public void Release()
        {
            _reservation.Release();
        }

        public bool Equals(StorageReservationHandle other)
        {
            return _id == other.id;
        }

        /// <summary>
        /// Folds the 64-bit id into an int by taking the remainder. Example: id 2147483648 hashes
        /// to 1.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) (_id % int.MaxValue);
        }
    }

    [SavegameManagerObject(queue = 100)]
    public class StorageReservationManager : SequentialPooledEntityManager<StorageReservationHandle, StorageReservation>
    {
        /// <summary>
        /// Handles created by the manager carry the entity, so they need no first lookup.
        /// </summary>
        protected override StorageReservationHandle CreateHandle(StorageReservation entity, ulong id)
        {
            return new StorageReservationHandle(id, entity);
        }

        protected override ulong GetEntityId(StorageReservationHandle handle)
        {
            return handle.id;
        }

        protected override StorageReservation PoolConstructor()
        {
            return new StorageReservation();
        }

        /// <summary>
        /// Release runs before Clear so the storage is told about the release while storage and the
        /// handle are still set.
        /// </summary>
        protected override void PoolOnReturn(StorageReservation entity)
        {
            entity.Release();
            entity.Clear();
        }

        /// <summary>
        /// Runs the base load step first and then re-subscribes each loaded reservation to its
        /// storage.
        /// </summary>
        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            foreach (var reservation in _entities)
            {
                reservation.Value.AfterSavegameLoad();
            }
        }
    }
}

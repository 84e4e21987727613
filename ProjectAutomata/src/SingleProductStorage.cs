/*
 * Holds any number of units of a single product type in a fixed number of slots. The current
 * product is null whenever the storage is empty, and any product can be put into an empty storage.
 * Pulling the last unit clears the product again. The storage does not support reservations, so
 * every reservation call logs an error and reports failure. The max-accepted value is a single
 * number shared by all products. Occupied count, max-accepted and product are saved with the
 * entity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>Simple storage with slots for 1 product type.</summary>
    [SavegameEntityComponent]
    public class SingleProductStorage : MonoBehaviour, IProductStorage
    {
        public event StorageEvent onPull;
        public event StorageEvent onPut;
        public event ReservationEvent onReserved;
        public event ReservationEvent onReservationReleased;

        /// <summary>
        /// Capacity in units; freeSlots is slots minus _occupied.
        /// </summary>
        public int slots;

        [SavegameSerialized]
        protected int _occupied;

        [SavegameSerialized]
        protected int _maxAccepted = 0;

        /// <summary>
        /// The product currently held, or null when empty. It is saved as a reference to a game
        /// data asset.
        /// </summary>
        [SavegameSerialized(isGameDataEntity = true)]
        protected ProductDefinition _product;

        public virtual int occupiedSlots => _occupied;
        public int freeSlots => slots - _occupied;
        public bool isEmpty => _product is null;

        /// <summary>
        /// Needs the exact current product and no more than is stored. Example: with 5 units of
        /// product A, CanTake(A, 5) is true and CanTake(A, 6) is false.
        /// </summary>
        public virtual bool CanTake(ProductDefinition definition, int amount)
        {
            //the right product and the amount available
            return (definition == _product && amount <= _occupied);
        }

        public virtual void Clear(ProductDefinition product = null)
        {
            _occupied = 0;
            _product = null;
        }

        /// <summary>
        /// The reservation flags are ignored, since this storage never holds reservations. A null
        /// definition counts everything, which is the same as counting the current product.
        /// </summary>
        public virtual int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            if (definition is null || definition == _product)
            {
                return _occupied;
            }
            
            return 0;
        }

        /// <summary>
        /// Single-argument calls land here and forward with put reservations ignored and pull
        /// reservations counted.
        /// </summary>
        public virtual int Count(ProductDefinition definition = null)
        {
            return Count(definition, true, false);
        }

        /// <summary>
        /// Returns 0 for a product other than the one stored. An empty storage reports its full
        /// free space for any product. Example: with slots 10 holding 3 of A, FreeSpace(A) is 7 and
        /// FreeSpace(B) is 0.
        /// </summary>
        public int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
        {
            if (definition is null || ProductIsCorrect(definition))
            {
                return freeSlots;
            }
            
            return 0;
        }
        
        /// <summary>
        /// The product argument is ignored; one limit applies to whatever is stored.
        /// </summary>
        public int GetMaxAccepted(ProductDefinition product)
        {
            return _maxAccepted;
        }

        public int GetSlots(ProductDefinition definition = null)
        {
            return slots;
        }

        /// <summary>
        /// Pulls at most what is stored. Example: with 4 stored, Pull(A, 6) returns 4 and empties
        /// the storage. Once the count reaches zero the product is cleared, so the next Put may
        /// bring in any product. The onPull event is passed the requested amount, not the pulled
        /// amount. A wrong product logs an error and pulls nothing.
        /// </summary>
        public int Pull(ProductDefinition definition, int amount, IActor puller = null)
        {
            if (definition == _product)
            {
                int pulled = Mathf.Min(amount, _occupied);

                _occupied -= pulled;
                if (_occupied == 0)
                {
                    _product = null;
                }

                onPull?.Invoke(definition, amount, puller);

                return pulled;
            }

            Debug.LogError($"Trying to pull the wrong product {definition} from storage {this}");
            return 0;
        }

        /// <summary>
        /// The reservation handle supplies the product, amount and reserver for the plain Pull.
        /// </summary>
        public virtual int Pull(StorageReservationHandle reservation)
        {
            return Pull(reservation.definition, reservation.amount, reservation.reserver);
        }

        /// <summary>
        /// The product is accepted if the storage is empty or already holds that product. The
        /// amount is clamped to the free slots. Example: slots 10 with 7 occupied; Put(A, 5) stores
        /// 3 and returns 3. The onPut event is passed the requested amount.
        /// </summary>
        public int Put(ProductDefinition definition, int amount, IActor putter = null)
        {
            if (!(ProductIsCorrect(definition)))
            {
                Debug.LogError($"Trying to put the wrong product {definition} from storage {this}");
                return 0;
            }

            int put = Mathf.Min(slots - _occupied, amount);

            _occupied += put;
            _product = definition;

            onPut?.Invoke(definition, amount, putter);

            return put;
        }

        public virtual int Put(StorageReservationHandle reservation)
        {
            return Put(reservation.definition, reservation.amount, reservation.reserver);
        }

        /// <summary>
        /// Always false, since no reservations are ever made here.
        /// </summary>
        public bool HasReservation(StorageReservationHandle storageReservation)
        {
            return false;
        }

        public virtual bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
        {
            Debug.LogError("Using reservations with non-reservable storage");
            return false;
        }

        public virtual void ReleaseReservation(StorageReservationHandle reservation)
        {
            Debug.LogError("Using reservations with non-reservable storage");
        }

        public virtual void ReleaseReservations(StorageReservationType type)
        {
            Debug.LogError("Using reservations with non-reservable storage");
        }

        /// <summary>
        /// Always fails and hands back the EMPTY handle.
        /// </summary>
        public virtual bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            Debug.LogError("Using reservations with non-reservable storage");
            reservation = StorageReservationHandle.EMPTY;
            return false;
        }

        public void SetMaxAccepted(ProductDefinition product, int value)
        {
            _maxAccepted = value;
        }

        public void ClearMaxAccepted()
        {
            _maxAccepted = 0;
        }

        /// <summary>
        /// Appends the current product, if there is one, to the caller's list and returns that same
        /// list.
        /// </summary>
        public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
        {
            if(!(_product is null))
                lst.Add(_product);

            return lst;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Yields nothing when empty; otherwise yields one Product holding the current definition
        /// and count.
        /// </summary>
        public IEnumerator<Product> GetEnumerator()
        {
            if (_product is null) 
                yield break;

            yield return Product.Create(_product, _occupied);
        }

        /// <summary>
        /// Subclasses call these to raise the reservation events, because the events can only be
        /// invoked from inside this class.
        /// </summary>
        protected void NotifyReserved(StorageReservationHandle storageReservation)
        {
            onReserved?.Invoke(storageReservation);
        }

        protected void NotifyReservationReleased(StorageReservationHandle storageReservation)
        {
            onReservationReleased?.Invoke(storageReservation);
        }

        //--------
        // HELPERS
        //--------
        protected bool ProductIsCorrect(ProductDefinition definition)
        {
            // True when the storage is empty or the definition matches what is stored.
            return _product is null || definition == _product;
        }

        /// <summary>
        /// Neither default lookup is available for this storage; both report false with 0.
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
    }
}

/*
 * Adds per-handle bookkeeping on top of the counter-based reservable storage. Each successful
 * Reserve stores its pooled handle in a savegame-serialized set and also adds to the per-type
 * counter in _reserved. ReleaseReservation removes the handle from that set and lowers the
 * counter. AfterSavegameLoad rebuilds the counters from the stored handles, so after loading the
 * set is what the counters are recomputed from.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace ProjectAutomata
{
    public class AdvancedSingleProductStorage : ReservableSingleProductStorage
    {

        /// <summary>
        /// Holds the handles of reservations made through Reserve. It is persisted so the _reserved
        /// totals can be rebuilt after a load.
        /// </summary>
        [SavegameSerialized]
        ReservationsSavegameHashset _reservations =
            new ReservationsSavegameHashset();

        public override void Clear(ProductDefinition product = null)
        {
            _occupied = 0;
            ReleaseReservations(StorageReservationType.PULL);
            // The product assignment is kept while put reservations are outstanding and is dropped
            // only when _reservedPut is zero. Put reservations are not released here.
            if (_reservedPut == 0)
            {
                _product = null;
            }
        }

        public override void ReleaseReservations(StorageReservationType type)
        {
            // Matching handles are copied into a pooled list first and handed back in a second
            // pass, so ReturnEntity is never called while _reservations is being enumerated.
            List<StorageReservationHandle> toBeReturned = ListPool<StorageReservationHandle>.Get();
            foreach (var reservation in _reservations)
            {
                if (reservation.type == type)
                {
                    toBeReturned.Add(reservation);
                }
            }

            foreach (var reservation in toBeReturned)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }
            ListPool<StorageReservationHandle>.Return(toBeReturned);
        }

        public override bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            reservation = StorageReservationHandle.EMPTY;
            if (CanReserve(product, amount, type, actor))
            {
                _reserved[(int) type] += amount;
                reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
                reservation.Initialize(amount, product, this, type, actor);
                _reservations.Add(reservation);
                NotifyReserved(reservation);
                return true;
            }

            return false;
        }

        public override void ReleaseReservation(StorageReservationHandle reservation)
        {
            if (ProductIsCorrect(reservation.definition))
            {
                if (_reservations.Remove(reservation))
                {
                    int reserved = _reserved[(int) reservation.type];
                    if (reservation.amount > reserved)
                    {
                        Debug.LogError($"Releasing more than is reserved int {this}, reservation: {reservation}");
                    }

                    _reserved[(int) reservation.type] = Mathf.Max(0, reserved - reservation.amount);
                }
                else
                {
                    Debug.LogError($"Storage reservation {reservation} not present in this storage {this}");
                }

                // Listeners are notified whenever the product matches, even when the handle was
                // not found in the set.
                NotifyReservationReleased(reservation);
            }
        }


        public void AfterSavegameLoad()
        {
            if (_reservations.RemoveWhere(res => !res.isValidHandle) > 0)
            {
                Debug.LogError($"Removing invalid reservations from {this}");
            }

            // Both counters are zeroed and then summed from the surviving handles; for example,
            // PUT handles of 3 and 4 give a PUT total of 7.
            _reserved[1] = 0;
            _reserved[0] = 0;
            foreach (var reservation in _reservations)
            {
                _reserved[(int) reservation.type] += reservation.amount;
            }
        }
    }
}

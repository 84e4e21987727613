/*
 * Extends the single-product storage with reservation counters. A PUT reservation holds back free
 * slots and a PULL reservation holds back stored items, so CanReserve and the Count overloads
 * subtract them. The totals live in a two-element savegame-serialized array indexed by
 * StorageReservationType. Reserve raises them, ReleaseReservation lowers them, and the
 * reservation-based Put and Pull hand the used handle back to the pool manager.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ReservableSingleProductStorage : SingleProductStorage
    {
        /// <summary>
        /// Indexed by casting StorageReservationType; the array has room for exactly two types.
        /// </summary>
        [SavegameSerialized]
        protected int[] _reserved = new int[2];

        protected int _reservedPut => _reserved[(int) StorageReservationType.PUT];
        protected int _reservedPull => _reserved[(int) StorageReservationType.PULL];
        
        /// <summary>
        /// Resolves to the single-argument Count, which is the stored amount minus pull
        /// reservations.
        /// </summary>
        public override int occupiedSlots => Count(null);

        /// <summary>
        /// With 10 stored, 3 put-reserved and 4 pull-reserved, the defaults give 6, including put
        /// reservations gives 9 and ignoring both gives 10. Any other product gives 0.
        /// </summary>
        public override int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
        {
            if (definition == null || definition == _product)
            {
                int count = _occupied;
                if (!ignorePutReservations)
                    count += _reservedPut;
                if (!ignorePullReservations)
                    count -= _reservedPull;
                return count;
            }

            return 0;
        }

        public override int Count(ProductDefinition definition = null)
        {
            if (definition == null || definition == _product)
            {
                return _occupied - _reservedPull;
            }

            return 0;
        }

        public override bool CanTake(ProductDefinition definition, int amount)
        {
            // Exactly the unreserved amount may be taken, e.g. 5 stored with 0 reserved can
            // take 5.
            return ProductIsCorrect(definition) && _occupied - _reservedPull >= amount;
        }

        public override int Pull(StorageReservationHandle reservation)
        {
            int pulled = Pull(reservation.definition, reservation.amount, reservation.reserver);
            ConsumeReservation(reservation, pulled);
            return pulled;
        }

        public override int Put(StorageReservationHandle reservation)
        {
            int putted = Put(reservation.definition, reservation.amount, reservation.reserver);
            ConsumeReservation(reservation, putted);
            return putted;
        }

        public override bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
        {
            if (!ProductIsCorrect(product))
                return false;

            // Pulls compete for unreserved stock and puts for unreserved space; for example, 20
            // slots with 10 stored and 3 put-reserved leave room to reserve 7. Any other type is
            // refused.
            if (type == StorageReservationType.PULL)
            {
                return _occupied - _reservedPull >= amount;
            }

            if (type == StorageReservationType.PUT)
            {
                return (slots - (_occupied + _reservedPut) >= amount);
            }

            return false;
        }

        public override void ReleaseReservations(StorageReservationType type)
        {
            // Only the total is reset; handles already issued are left as they are.
            _reserved[(int) type] = 0;
        }

        public override bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
        {
            reservation = StorageReservationHandle.EMPTY;
            if (CanReserve(product, amount, type, actor))
            {
                _reserved[(int) type] += amount;
                reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
                reservation.Initialize(amount, product, this, type, actor);
                NotifyReserved(reservation);
                return true;
            }

            return false;
        }

        public override void ReleaseReservation(StorageReservationHandle reservation)
        {
            // A reservation for another product is ignored without notification.
            if (ProductIsCorrect(reservation.definition))
            {
                int reserved = _reserved[(int) reservation.type];
                if (reservation.amount > reserved)
                {
                    Debug.LogError($"Releasing more than is reserved int {this}, reservation: {reservation}");
                }

                // Clamped at zero so an over-release, which is logged above, cannot drive the
                // total negative.
                _reserved[(int) reservation.type] = Mathf.Max(0, reserved - reservation.amount);
                NotifyReservationReleased(reservation);
            }
        }

        public override void Clear(ProductDefinition product = null)
        {
            // Both reservation totals are dropped before the base clear runs.
            _reserved[(int) StorageReservationType.PULL] = 0;
            _reserved[(int) StorageReservationType.PUT] = 0;
            base.Clear(product);
        }

        /// <summary>
        /// An invalid handle is skipped. A valid one is returned to the pool after any mismatch
        /// between the moved amount and the reserved amount is logged.
        /// </summary>
        protected void ConsumeReservation(StorageReservationHandle reservation, int actualAmount)
        {
            if (reservation.isValidHandle)
            {
                if (actualAmount != reservation.amount)
                {
                    Debug.LogError($"Pulled / Put {actualAmount}, while reserved {reservation.amount} in {this}", this);
                }

                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }
        }
    }
}

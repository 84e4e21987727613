/*
 * Tracks, for one owner, the set of live reservation handles and running per-product totals for
 * each reservation type. Add and remove keep both structures in step. Clear returns matching
 * reservations to the pool manager. Only the handle list is saved, and the set and totals are
 * rebuilt from it after loading.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class StorageReservationCache
    {
        private HashSet<StorageReservationHandle> _reservations = new HashSet<StorageReservationHandle>();
        /// <summary>
        /// Totals keyed by product asset id, holding one counter per reservation type.
        /// </summary>
        private Dictionary<int, ReservationAmount> _amounts = new Dictionary<int, ReservationAmount>();

        [SavegameSerialized]
        private List<StorageReservationHandle> _serializedReservations = new List<StorageReservationHandle>();

        /// <summary>
        /// The amount, type and product are read through the handle, so the manager must still hold
        /// this reservation.
        /// </summary>
        public void AddReservation(StorageReservationHandle reservation)
        {
            _reservations.Add(reservation);
            Utils.GetSafe<int, ReservationAmount>(_amounts, reservation.definition.AssetId).Add(reservation.type, reservation.amount);
        }

        /// <summary>
        /// Subtracts the amount recorded on the reservation. The totals stay correct only when each
        /// removal matches an earlier add with unchanged amount and type.
        /// </summary>
        public void RemoveReservation(StorageReservationHandle reservation)
        {
            _reservations.Remove(reservation);
            Utils.GetSafe<int, ReservationAmount>(_amounts, reservation.definition.AssetId).Add(reservation.type, -reservation.amount);
        }

        public bool ContainsReservation(StorageReservationHandle reservation)
        {
            return _reservations.Contains(reservation);
        }

        /// <summary>
        /// A null product sums this type over all products. Example: 4 of A and 2 of B reserved for
        /// one type gives 6.
        /// </summary>
        public int Count(StorageReservationType type, ProductDefinition product)
        {
            if (product != null)
            {
                return Utils.GetSafe<int, ReservationAmount>(_amounts, product.AssetId).Get(type);
            }

            int total = 0;
            foreach (var amount in _amounts)
            {
                total += amount.Value.Get(type);
            }

            return total;
        }

        /// <summary>
        /// Matching handles are copied out first, so _reservations is not enumerated while each
        /// entity goes back to the pool. The pool's return path calls Release, which reaches the
        /// storage's ReleaseReservation.
        /// </summary>
        public void Clear(StorageReservationType type, ProductDefinition product = null)
        {
            List<StorageReservationHandle> toRelease = ListPool<StorageReservationHandle>.Get();

            foreach (var reservation in _reservations)
            {
                if (reservation.type == type && (product == null || reservation.definition == product))
                {
                    toRelease.Add(reservation);
                }
            }

            foreach (var reservation in toRelease)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }

            ListPool<StorageReservationHandle>.Return(toRelease);
        }

        /// <summary>
        /// Copies the live set into the saved list, since only that list is saved.
        /// </summary>
        public void OnSavegameSerialize()
        {
            _serializedReservations.Clear();
            foreach (var reservation in _reservations)
            {
                _serializedReservations.Add(reservation);
            }
        }

        /// <summary>
        /// Rebuilds the set and totals through AddReservation. This reads each reservation's data
        /// through its handle, so the manager must already hold the loaded entities.
        /// </summary>
        public void AfterSavegameLoad()
        {
            _reservations.Clear();
            foreach (var reservation in _serializedReservations)
            {
                AddReservation(reservation);
            }
        }

        /// <summary>
        /// One counter per reservation type, indexed by the enum's int value; there are two slots.
        /// </summary>
        private class ReservationAmount
        {
            private int[] _data;

            public ReservationAmount()
            {
                _data = new int[2];
            }

            public int Get(StorageReservationType type)
            {
                return _data[(int) type];
            }

            public void Add(StorageReservationType type, int value)
            {
                _data[(int) type] += value;
            }
        }
    }
}

using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Deliveries that match a contract go to the contract target instead of storage; everything
    /// else falls back to the base storage.
    /// </summary>
    [SavegameEntityComponent]
    public class ContractConsumeStorage : ProductSpecificProductStorage
    {
        LazyComponentRef<ContractsTarget> _cTarget;

        private ContractsTarget _contractTarget => _cTarget.Get(this);

        /// <summary>
        /// Free space available in this storage.
        /// </summary>
        /// <param name="product">Product. If null, freeSpace is overall free space in the storage. If not null, freeSpace is the free space for that specific product in the storage.</param>
        /// <param name="ignorePutReservations">Ignore put reservations.</param>
        /// <param name="ignorePullReservations">If true, pull reserved space will not be included in non specific free space calculation (note: it will however be included in specific product free space calculation.</param>
        /// <param name="reserver">The Actor making the reservation for this storage</param>
        /// <returns></returns>
        public override int FreeSpace(ProductDefinition product = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
        {
            if(_contractTarget.TryGetContract(reserver, product, out var c))
            {
                // Space left is the contract amount less what has been delivered or reserved,
                // never below 0.
                return Mathf.Max(0, c.amount - (c.delivered + c.reserved));
            }
            return base.FreeSpace(product, ignorePutReservations, ignorePullReservations, reserver);
        }

        public override bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver, out StorageReservationHandle reservation)
        {
            if (_contractTarget.TryGetContract(reserver, product, out var c))
            {
                // Contract reservations are tracked in _contractReservations, not in the base
                // storage, so HasReservation checks both.
                reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
                reservation.Initialize(amount, product, this, type, reserver);
                _contractTarget.OnReserved(reservation);
                _contractReservations.AddReservation(reservation);
                return true;
            }
            else
            {
                return base.Reserve(product, amount, type, reserver, out reservation);
            }
        }

        public override void ReleaseReservation(StorageReservationHandle reservation)
        {
            // A contract's reservation is released after the delivery that completes the contract, too.
            if (_contractReservations.ContainsReservation(reservation))
            {
                _contractReservations.RemoveReservation(reservation);
                _contractTarget.OnReservationReleased(reservation);
            }
            else
            {
                base.ReleaseReservation(reservation);
            }
        }

        public override int Put(StorageReservationHandle reservation)
        {
            // The pooled handle is returned after the put.
            int retVal = Put(reservation.definition, reservation.amount, reservation.reserver);
            if (reservation.isValidHandle)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }
            return retVal;
        }

        public override int Put(ProductDefinition definition, int amount, IActor putter = null)
        {
            if (_contractTarget.TryGetContract(putter, definition, out var c))
            {
                _contractTarget.OnPut(definition, amount, putter);
                // The whole amount is reported as accepted for contract products.
                return amount;
            }
            else
            {
                return base.Put(definition, amount, putter);
            }
        }

        public override bool HasReservation(StorageReservationHandle storageReservation) => base.HasReservation(storageReservation) || this._contractReservations.ContainsReservation(storageReservation);

        [SavegameSerialized]
        private StorageReservationCache _contractReservations = new StorageReservationCache();
        

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();
            // The contract reservation cache also has to be restored after loading.
            _contractReservations.AfterSavegameLoad();
        }

    }

}

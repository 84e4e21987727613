/*
 * Sits on a settlement building and relays its storage's put, reservation and reservation-release
 * notifications as events that also carry the settlement. It also answers the logistics accept
 * check for incoming products. Callers add and remove delivery records, and CanAccept allows a
 * product only when some record names the same actor by reference and is associated with that
 * product. Storage handlers are attached in Start and detached in OnDestroy.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class SettlementDeliveryEventTarget : BuildingBehaviour, ILogisticsAcceptControl
    {
        public delegate void StorageChangedDelegate(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement);

        public event StorageChangedDelegate onStoragePut;
        public event StorageChangedDelegate onStorageReserved;
        public event StorageChangedDelegate onStorageReservationReleased;

        public void Start()
        {
            storage.onPut += OnStoragePut;
            storage.onReserved += OnStorageReserved;
            storage.onReservationReleased += OnStorageReservationReleased;
        }

        public void OnDestroy()
        {
            // The storage may already be gone at destroy time, so detaching is skipped rather than
            // dereferencing null.
            if (storage != null)
            {
                storage.onPut -= OnStoragePut;
                storage.onReserved -= OnStorageReserved;
                storage.onReservationReleased -= OnStorageReservationReleased;
            }
        }

        /// <summary>
        /// Records are kept in insertion order. Remove drops only the first match, so a record
        /// added twice has to be removed twice.
        /// </summary>
        readonly List<WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData> _deliveries = new List<WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData>();
        
        public void AddDeliveryData(WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData data)
        {
            _deliveries.Add(data);
        }

        public void RemoveDeliveryData(WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData data)
        {
            _deliveries.Remove(data);
        }
        
        public bool CanAccept(IActor actor, ProductDefinition product)
        {
            foreach (var delivery in _deliveries)
            {
                // The actor is compared by reference identity, not by equality. With no records,
                // every product is rejected.
                if (ReferenceEquals(delivery.deliverer, actor) && delivery.IsProductAssociated(product)) return true;
            }

            return false;
        }

        void OnStorageReservationReleased(StorageReservationHandle reservation)
        {
            // Unpacks the reservation handle into definition, amount and reserver, then adds this
            // building's settlement.
            onStorageReservationReleased?.Invoke(reservation.definition, reservation.amount, reservation.reserver, settlement);
        }

        void OnStorageReserved(StorageReservationHandle reservation)
        {
            onStorageReserved?.Invoke(reservation.definition, reservation.amount, reservation.reserver, settlement);
        }

        void OnStoragePut(ProductDefinition definition, int amount, IActor deliverer)
        {
            // Passes the deliverer reported by the storage through as the actor argument.
            onStoragePut?.Invoke(definition, amount, deliverer, settlement);
        }
    }
}

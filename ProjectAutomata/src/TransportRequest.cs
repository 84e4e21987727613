/*
 * Holds one pooled transport request: the direction product moves between two buildings, the
 * amount, the network, and an optional validator and payment handler. Callers reach it through
 * TransportRequestHandle, and every notification passes the handle the pooled entity manager gives
 * for this object. Clear resets each field and drops all event subscribers so the object can be
 * reused. When saving, the network is stored by name and looked up again after loading.
 */
using System;
using Campaign;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class TransportRequest
    {
        [SavegameSerialized]
        public TransportRequestStatus status;
        [SavegameSerialized]
        public TransportRequestType type;
        [SavegameSerialized]
        public BuildingLogistics origin;
        [SavegameSerialized]
        public BuildingLogistics destination;
        [SavegameSerialized]
        public int distance;
        /// <summary>
        /// Not saved itself; it is carried across a save through _networkName.
        /// </summary>
        public NetworkManager network;
        [SavegameSerialized]
        public ProductDefinition product;
        [SavegameSerialized]
        public int productAmount;
        [SavegameSerialized]
        public ITransportRequestValidatorBehaviour validator;
        [SavegameSerialized]
        public ITransportRequestPaymentHandlerBehaviour paymentHandler;
        [SavegameSerialized]
        private string _networkName;

        public event Action<TransportRequestHandle, Vehicle, float> paidForDispatch;
        public event Action<TransportRequestHandle> deliveriesCompleted;
        public event Action<TransportRequestHandle> completed;

        public void Clear()
        {
            type = TransportRequestType.INVALID;
            status = TransportRequestStatus.INVALID;
            origin = null;
            destination = null;
            distance = 0;
            network = null;
            product = null;
            productAmount = 0;
            validator = null;
            paymentHandler = null;
            paidForDispatch = null;
            deliveriesCompleted = null;
            completed = null;
        }

        /// <summary>
        /// Checks both reservations without making them; both checks run, so both outputs are
        /// always set. DELIVER_TO pulls from origin and puts into destination, PICKUP_FROM reverses
        /// this, and the put check passes origin's owner. Any other type throws
        /// InvalidOperationException.
        /// </summary>
        public bool CanReserve(out bool canPut, out bool canPull)
        {
            IProductStorage pullStorage;
            IProductStorage putStorage;
            switch (type)
            {
                case TransportRequestType.DELIVER_TO:
                    pullStorage = origin.building.storage;
                    putStorage = destination.building.storage;
                    break;
                case TransportRequestType.PICKUP_FROM:
                    pullStorage = destination.building.storage;
                    putStorage = origin.building.storage;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Invalid {0} '{1}'.", "TransportRequestType", type));
            }
            canPut = putStorage.CanReserve(product, productAmount, StorageReservationType.PUT, origin.owner);
            canPull = pullStorage.CanReserve(product, productAmount, StorageReservationType.PULL);
            return canPut && canPull;
        }

        /// <summary>
        /// With no validator, the request counts as valid.
        /// </summary>
        public bool Validate()
        {
            return validator?.ValidateRequest(ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle(this)) ?? true;
        }

        /// <summary>
        /// Without a payment handler, nothing is paid and 0 is returned; paidForDispatch fires only
        /// for a positive payment.
        /// </summary>
        public float PayVehicleDispatch(Vehicle vehicle)
        {
            if (paymentHandler == null)
            {
                return 0;
            }
            var paid = paymentHandler.PayVehicleDispatch(this, vehicle);
            if (paid > 0)
            {
                paidForDispatch?.Invoke(
                    ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle(this),
                    vehicle,
                    paid);
            }
            return paid;
        }

        public void OnSavegameSerialize()
        {
            // network must be set at save time.
            _networkName = network.networkName;
        }

        public void AfterSavegameLoad()
        {
            network = ManagerBehaviour<World>.instance.networks.GetNetwork(_networkName);
            // Cleared after the lookup, since it is only needed across a save.
            _networkName = null;
        }

        /** Invoked when all existing deliveries for this request are completed, but the request is still ongoing */
        public void NotifyDeliveriesCompleted()
        {
            deliveriesCompleted?.Invoke(
                ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle(this)
                );
        }

        /// <summary>
        /// The campaign controller, when present, is told before completed subscribers are invoked.
        /// </summary>
        public void Complete()
        {
            status = TransportRequestStatus.SUCCEEDED;
            if (ManagerBehaviour<CampaignController>.instance != null)
            {
                ManagerBehaviour<CampaignController>.instance.OnTransportRequestCompleted(this);
            }
            completed?.Invoke(
                ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle(this)
                );
        }

        /// <summary>
        /// Raises the same completed event as Complete, so subscribers tell the outcomes apart by
        /// status.
        /// </summary>
        public void Fail()
        {
            status = TransportRequestStatus.FAILED;
            completed?.Invoke(
                ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle(this)
                );
        }
    }
}

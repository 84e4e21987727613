/*
 * Identifies a TransportRequest by a ulong id, so the request can be saved and compared by value.
 * On first use, the request is fetched from the pooled entity manager and cached in this struct
 * value; properties, events and methods then forward to it. Only the id is saved, because the
 * cache is non-serialized.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameSpecialSerialized]
    public struct TransportRequestHandle : IEquatable<TransportRequestHandle>
    {
        public static TransportRequestHandle INVALID = new TransportRequestHandle(SequentialPooledEntityManager<TransportRequestHandle, TransportRequest>.INVALID_ID);

        public ulong id
        {
            get => _id;
        }

        #region Handle properties

        [SavegameSerialized]
        private ulong _id;
        [NonSerialized]
        private TransportRequest _cache;

        public TransportRequestHandle(ulong id)
        {
            _id = id;
            _cache = null;
        }

        public TransportRequestHandle(ulong id, TransportRequest request)
        {
            _id = id;
            _cache = request;
        }

        /// <summary>
        /// False when the manager is absent or no longer holds this id.
        /// </summary>
        public bool IsValidHandle
        {
            get => ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance?.HasEntity(this) ?? false;
        }

        /// <summary>
        /// The cache is written to this struct value only, so copies taken before the first lookup
        /// repeat it; with no manager the result is null and the lookup is retried next time.
        /// </summary>
        private TransportRequest _request
        {
            get
            {
                if (_cache == null)
                {
                    _cache = ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance?.GetEntity(this);
                }
                return _cache;
            }
        }
        #endregion

        #region Members

        public TransportRequestStatus status { get => _request.status; set => _request.status = value; }
        public TransportRequestType type { get => _request.type; set => _request.type = value; }
        public BuildingLogistics origin { get => _request.origin; set => _request.origin = value; }
        public BuildingLogistics destination { get => _request.destination; set => _request.destination = value; }
        public int distance { get => _request.distance; set => _request.distance = value; }
        public NetworkManager network { get => _request.network; set => _request.network = value; }
        public ProductDefinition product { get => _request.product; set => _request.product = value; }
        public int productAmount { get => _request.productAmount; set => _request.productAmount = value; }
        public ITransportRequestValidatorBehaviour validator { get => _request.validator; set => _request.validator = value; }
        public ITransportRequestPaymentHandlerBehaviour paymentHandler { get => _request.paymentHandler; set => _request.paymentHandler = value; }

        public event Action<TransportRequestHandle, Vehicle, float> paidForDispatch
        {
            add => _request.paidForDispatch += value;
            remove => _request.paidForDispatch -= value;
        }

        public event Action<TransportRequestHandle> deliveriesCompleted
        {
            add => _request.deliveriesCompleted += value;
            remove => _request.deliveriesCompleted -= value;
        }

        public event Action<TransportRequestHandle> completed
        {
            add => _request.completed += value;
            remove => _request.completed -= value;
        }

        public bool CanReserve(out bool canPut, out bool canPull)
        {
            return _request.CanReserve(out canPut, out canPull);
        }

        /// <summary>
        /// Passes this handle straight to the validator instead of calling the request's own
        /// Validate; no validator counts as valid.
        /// </summary>
        public bool Validate()
        {
            return validator?.ValidateRequest(this) ?? true;
        }

        public float PayVehicleDispatch(Vehicle vehicle)
        {
            return _request.PayVehicleDispatch(vehicle);
        }

        public void NotifyDeliveriesCompleted()
        {
            _request.NotifyDeliveriesCompleted();
        }

        public void Complete()
        {
            _request.Complete();
        }

        public void Fail()
        {
            _request.Fail();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Folds the 64-bit id into int range; e.g. id int.MaxValue + 5 hashes to 5.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(_id % int.MaxValue);
        }

        /// <summary>
        /// Compares ids only; the cached reference plays no part.
        /// </summary>
        public bool Equals(TransportRequestHandle other)
        {
            return other._id == _id;
        }

        /// <summary>
        /// Validity is checked first, so an invalid handle prints only its id without touching the
        /// request.
        /// </summary>
        public override string ToString()
        {
            if (!IsValidHandle)
            {
                return $"REQUEST: Invalid ID: {_id}";
            }

            return $"REQUEST: {_id}, origin: {origin} destination: {destination}, " +
                   $" product: {product}, amount {productAmount}, state: {status}";
        }

        #endregion
    }
}

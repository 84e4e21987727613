/*
 * Base for buildings that trade products with warehouses and product distributors found nearby by
 * building discoverers. Register and Unregister calls keep the list of warehouses in range, the
 * cached closest warehouse, the road paths and a per-product map of distributors that are valid
 * sources. When auto-warehouse logistics is on and a push-capable subclass supplies products to
 * send, MakeTransportRequests queues deliveries to the active warehouse. It skips products that a
 * distributor with free space can take. A manually chosen warehouse overrides the closest one.
 * Subclasses supply needs and sending products, and CountNeededAmountCommon turns a cycle count
 * into an amount to request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class WarehouseClientBase : TransportManagerUser, IDiscoverable, ITransportRequestValidatorBehaviour,
                                        ICopyableSettings, IWarehouseClient, IBuildingBuiltCallbackReceiver
    {
        /// <summary>
        /// Lists are taken from ListPool and returned when their last distributor is removed or in
        /// OnDestroy.
        /// </summary>
        private Dictionary<ProductDefinition, List<ProductDistributor>> _distributorsByProduct =
            new Dictionary<ProductDefinition, List<ProductDistributor>>();

        [SerializeField] private bool _canUseProductDistributor = true;

        [SerializeField]
        private List<Warehouse> _warehousesInRange;

        /// <summary>
        /// Manual choice; cleared when its warehouse leaves range, and the warehouse getter prefers
        /// it over the closest one.
        /// </summary>
        [SavegameSerialized]
        protected Warehouse _manualWarehouse;

        [SavegameSerialized]
        protected Warehouse _closestWarehouse;

        public virtual int cycles { get; set; }
        public virtual bool infiniteCycles => false;
        public virtual bool hasAllNeededProducts => false;

        public bool canUseProductDistributor => _canUseProductDistributor;

        public virtual bool autoWarehousePush => (logistics.options & LogisticsUserOptions.AUTO_WH) != 0;

        public ReadOnlyList<Warehouse> warehousesInRange => new ReadOnlyList<Warehouse>(_warehousesInRange);
        public Warehouse manualTarget => _manualWarehouse;
        public Warehouse closestWarehouse => _closestWarehouse;

        /// <summary>
        /// The getter prefers the manual choice and falls back to the closest warehouse; the setter
        /// only changes the manual choice.
        /// </summary>
        public Warehouse warehouse
        {
            get { return _manualWarehouse ?? _closestWarehouse; }
            set
            {
                _manualWarehouse = value;
            }
        }

        public virtual bool canPush => false;
        public virtual bool canPull => false;

        public virtual ReadOnlyList<Product> GetNeededProducts()
        {
            return new ReadOnlyList<Product>();
        }

        public virtual bool CanBeDiscovered(IActor owner)
        {
            return owner == building.GetOwner();
        }

        public virtual int CountNeededAmount(ProductDefinition ingredient, IActor actor)
        {
            return 0;
        }

        public virtual void AcquireProduct(Warehouse warehouse, ProductDefinition product, int amount)
        {
            transport.EnqueueRequest(TransportRequestType.PICKUP_FROM, logistics, warehouse.logistics,
                defaultFleet.vehiclePrefab.networkManager, product, amount, this, paymentHandler);
        }

        protected virtual ReadOnlyList<Product> GetSendingProducts()
        {
            return new ReadOnlyList<Product>();
        }

        /// <summary>
        /// Pushing needs the base conditions, the AUTO_WH option, a current warehouse, a subclass
        /// that allows pushing and a road path to that warehouse.
        /// </summary>
        protected override bool CanMakeTransportRequests()
        {
            return base.CanMakeTransportRequests() && (logistics.options & LogisticsUserOptions.AUTO_WH) != 0 &&
                   warehouse && canPush && HasPathToWarehouse();
        }

        /// <summary>
        /// For each sending product, sends as much as both this building holds and the warehouse
        /// can store. Example: 12 in storage and 5 free in the warehouse queue a delivery of 5;
        /// zero free space skips the product.
        /// </summary>
        protected override void MakeTransportRequests()
        {
            var sendingProducts = GetSendingProducts();
            if (!sendingProducts.notNull)
                return;

            foreach (var product in sendingProducts)
            {
                // If distributors may be used and one for this product has free space, the product
                // is left for the distributor and no warehouse delivery is made.
                if (canUseProductDistributor && HasDistributorForProduct(product.definition))
                    continue;

                if (!warehouse.AcceptsPush(building, product.definition,
                        Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY))
                    continue;

                var currentCount = building.storage.Count(product.definition);
                var freeSpaceInWarehouse = warehouse.storage.FreeSpace(product.definition);
                var amountToSend = Mathf.Min(currentCount, freeSpaceInWarehouse);

                if (amountToSend <= 0)
                    continue;

                transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, warehouse.logistics,
                    defaultFleet.vehiclePrefab.networkManager, product.definition, amountToSend, this, paymentHandler);
            }
        }

        /// <summary>
        /// The warehouse component is checked first, so a discoverer that also has a distributor is
        /// registered only as a warehouse; Unregister follows the same order.
        /// </summary>
        public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
            var warehouse = buildingDiscoverer.GetComponent<Warehouse>();

            if (warehouse)
            {
                RegisterWarehouse(warehouse);
                return;
            }

            var distributor = buildingDiscoverer.GetComponent<ProductDistributor>();

            if (distributor)
                RegisterProductDistributor(distributor);
        }

        private void RegisterWarehouse(Warehouse warehouse)
        {
            _warehousesInRange.Add(warehouse);
            // The closest warehouse is recomputed on each addition, so the cached value stays
            // current as warehouses are found.
            _closestWarehouse = GetClosestWarehouse();

            transport.AddPath(warehouse.logistics, ConnectivityNetworks.Road);
        }

        private void RegisterProductDistributor(ProductDistributor distributor)
        {
            // Distributors that do not accept this building as a source are never stored;
            // Unregister applies the same test.
            if (!distributor.IsValidSource(building))
                return;

            foreach (var definition in distributor.distributedProducts)
            {
                if (!_distributorsByProduct.TryGetValue(definition, out var distributors))
                {
                    distributors = ListPool<ProductDistributor>.Get();
                    _distributorsByProduct[definition] = distributors;
                }

                distributors.Add(distributor);
            }
        }

        public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
            var warehouse = buildingDiscoverer.GetComponent<Warehouse>();

            if (warehouse)
            {
                UnregisterWarehouse(warehouse);
                return;
            }

            var distributor = buildingDiscoverer.GetComponent<ProductDistributor>();

            if (distributor)
                UnregisterProductDistributor(distributor);
        }

        private void UnregisterWarehouse(Warehouse warehouse)
        {
            // Only warehouses that were registered are handled; for an unknown one, no requests
            // are cancelled and no path is removed.
            if (!_warehousesInRange.Remove(warehouse))
                return;

            transport.CancelRequestsWithDestination(warehouse.building);
            transport.RemovePath(warehouse.logistics, ConnectivityNetworks.Road);

            _closestWarehouse = GetClosestWarehouse();
            // The manual choice is cleared only after the recomputation; the getter then falls
            // back to the new closest warehouse.
            if (_manualWarehouse == warehouse) _manualWarehouse = null;
        }

        private void UnregisterProductDistributor(ProductDistributor distributor)
        {
            if (!distributor.IsValidSource(building))
                return;

            foreach (var definition in distributor.distributedProducts)
            {
                if (!_distributorsByProduct.TryGetValue(definition, out var distributors) ||
                    !distributors.Remove(distributor))
                {
                    Debug.LogError("Unregistering unknown distributor.");
                    continue;
                }

                // An empty list is removed from the map and returned to the pool, so the map holds
                // only keys that have distributors.
                if (distributors.Count == 0)
                {
                    _distributorsByProduct.Remove(definition);
                    ListPool<ProductDistributor>.Return(distributors);
                }
            }
        }

        /// <summary>
        /// Measures squared distance on the horizontal plane (y zeroed) and prefers the nearest
        /// user-enabled warehouse, falling back to the nearest of all. Example: a disabled one at
        /// distance 3 (9) and an enabled one at 5 (25) give the enabled one. With no warehouses in
        /// range it returns null.
        /// </summary>
        private Warehouse GetClosestWarehouse()
        {
            var shortestDistance = Mathf.Infinity;
            Warehouse closestWarehouse = null;

            var shortestDistanceActive = Mathf.Infinity;
            Warehouse closestWarehouseActive = null;

            foreach (var warehouse in _warehousesInRange)
            {
                var delta = transform.position - warehouse.transform.position;
                delta.y = 0;

                var distanceSqr = delta.sqrMagnitude;
                if (distanceSqr < shortestDistance)
                {
                    shortestDistance = distanceSqr;
                    closestWarehouse = warehouse;
                }

                if (warehouse.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                {
                    if (distanceSqr < shortestDistanceActive)
                    {
                        shortestDistanceActive = distanceSqr;
                        closestWarehouseActive = warehouse;
                    }
                }
            }

            return closestWarehouseActive ? closestWarehouseActive : closestWarehouse;
        }

        public bool HasPathToWarehouse()
        {
            return warehouse && transport.HasPath(warehouse.logistics, ConnectivityNetworks.Road);
        }

        public bool TryGetPathToWarehouse(out List<int> path)
        {
            return GetPath(false, out path);
        }

        public bool TryGetPathFromWarehouse(out List<int> path)
        {
            return GetPath(true, out path);
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }

        /// <summary>
        /// Copies the manual warehouse to the other client only when that warehouse's range covers
        /// the other building's tile; otherwise the other client's manual choice is cleared.
        /// </summary>
        public virtual void WriteMySettingsTo(object other)
        {
            var o = (WarehouseClientBase) other;
            if (!_manualWarehouse ||
                !_manualWarehouse.IsWithinRange(Tile.GetIndex(o.transform.position))) o._manualWarehouse = null;
            else o._manualWarehouse = _manualWarehouse;
        }

        /// <summary>
        /// A distributor counts only while it has free space for this product, so a full
        /// distributor lets warehouse pushes resume.
        /// </summary>
        public bool HasDistributorForProduct(ProductDefinition product)
        {
            if (!_distributorsByProduct.TryGetValue(product, out var distributors))
                return false;

            foreach (var distributor in distributors)
            {
                if (distributor.storage.FreeSpace(product) > 0)
                    return true;
            }

            return false;
        }

        protected override void Awake()
        {
            base.Awake();

            logistics.optionsChanged += LogisticsOptionsChanged;
        }

        protected virtual void OnDestroy()
        {
            logistics.optionsChanged -= LogisticsOptionsChanged;

            foreach (var distributorList in _distributorsByProduct.Values)
                ListPool<ProductDistributor>.Return(distributorList);
        }

        /// <summary>
        /// Turning AUTO_WH on re-adds road paths to each warehouse in range; turning it off clears
        /// the errors. Either way, the component's enabled state follows the option.
        /// </summary>
        private void LogisticsOptionsChanged(ILogisticsUser sender, LogisticsUserOptions options)
        {
            var newEnabled = (options & LogisticsUserOptions.AUTO_WH) != 0;

            if (newEnabled)
            {
                foreach (var warehouse in warehousesInRange)
                    transport.AddPath(warehouse.logistics, ConnectivityNetworks.Road);
            }
            else
            {
                errors.Clear();
            }

            enabled = newEnabled;
        }

        /// <summary>
        /// The from flag chooses the path direction: true asks for a path from the warehouse, false
        /// for a path to it. With no warehouse, path is null and the result is false.
        /// </summary>
        protected bool GetPath(bool from, out List<int> path)
        {
            path = null;

            if (!warehouse)
                return false;

            return from
                ? transport.TryGetPathFrom(warehouse.logistics, ConnectivityNetworks.Road, out path)
                : transport.TryGetPath(warehouse.logistics, ConnectivityNetworks.Road, out path);
        }

        public virtual void OnBuilt(Building building)
        {
            // Once built, each warehouse in range is asked to update its pull operations for this
            // client.
            foreach (var warehouse in _warehousesInRange)
                warehouse.UpdateAllOperations(this, Warehouse.Operation.PULL);
        }

        /// <summary>
        /// Returns how much of the product to request, between 0 and the storage's free space.
        /// Example: 3 cycles at 2 per cycle is 6; with 2 modules it becomes 12; one module passing
        /// the flag check brings it to 10; 4 already stored gives 6; with 5 free space the result
        /// is 5.
        /// </summary>
        protected int CountNeededAmountCommon(ProductDefinition product, int needPerCycle, bool infiniteCycles,
            int cycles, bool hasAllNeededProducts)
        {
            int realAmount;

            if (infiniteCycles)
            {
                // With infinite cycles, the stored count is still subtracted below and the result
                // is capped by free space.
                realAmount = int.MaxValue;
            }
            else
            {
                // A finite zero or negative cycle count requests nothing, whatever the storage
                // holds.
                if (cycles <= 0)
                    return 0;

                realAmount = cycles * needPerCycle;

                if (building.moduleOwner)
                {
                    realAmount *= building.moduleOwner.moduleCount;

                    foreach (var module in building.moduleOwner.modules)
                    {
                        if (module.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet |
                                                           BuildingStateFlags.IsWorking))
                        {
                            realAmount -= needPerCycle;
                        }
                    }
                }
                else if (hasAllNeededProducts)
                {
                    realAmount -= needPerCycle;
                }
            }

            realAmount -= storage.Count(product, false, false);
            realAmount = Mathf.Min(realAmount, storage.FreeSpace(product));
            return Mathf.Max(0, realAmount);
        }
    }
}

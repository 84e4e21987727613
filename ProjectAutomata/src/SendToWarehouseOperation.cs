using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /*
     * This Operation should be added to every module that has a single place in the world
     * Then it automatically registers to warehouses and the product can be send out with a single call.
     */
    public class SendToWarehouseOperation : BuildingBehaviour, IDiscoverable, ITransportRequestValidatorBehaviour
    {
        /// <summary>
        /// Kept sorted by distance from this building, so the first entry is always the nearest
        /// registered warehouse.
        /// </summary>
        private List<Warehouse> _warehouses = new List<Warehouse>();
        private LazyComponentRef<BuildingTransportManager> _transport;
        private LazyComponentRef<JITVehicleFleet> _fleet;
        private LazyComponentRef<DefaultTransportRequestPaymentHandlerBehaviour> _defaultPaymenetHandler;

        private DefaultTransportRequestPaymentHandlerBehaviour defaultPaymenetHandler =>
            _defaultPaymenetHandler.Get(building);

        JITVehicleFleet fleet => _fleet.Get(building);

        public bool canSend => targetWarehouse != null;

        /// <summary>
        /// Best warehouse for sending
        /// </summary>
        Warehouse targetWarehouse => _warehouses.Count > 0 ? _warehouses[0] : null;

        public bool CanBeDiscovered(IActor owner) => owner == building.GetOwner();

        public bool CanSend(ProductDefinition product, int amount)
        {
            if (!canSend) 
                return false;

            // Free space is read with the default reservation settings, so space already promised
            // to other deliveries is not offered.
            return targetWarehouse.storage.FreeSpace(product) >= amount;
        }

        public void Send(ProductDefinition product)
        {
            if (!canSend)
                return;

            // Sends only what is unreserved here, capped by the space free at the warehouse.
            int count = building.storage.Count(product);
            count = Mathf.Min(count, targetWarehouse.storage.FreeSpace(product));

            if (count <= 0)
                return;
            transport.EnqueueRequest(TransportRequestType.DELIVER_TO,
                building.logistics, targetWarehouse.logistics,
                fleet.vehiclePrefab.networkManager,
                product, count, validator: this, paymentHandler: defaultPaymenetHandler);
        }

        public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
            var warehouse = buildingDiscoverer.GetComponent<Warehouse>();
            if (warehouse)
            {
                _warehouses.Add(warehouse);
                transport.AddPath(warehouse.logistics, ConnectivityNetworks.Road);
                // The list is sorted again after every change, so the first entry is the nearest
                // warehouse.
                _warehouses.Sort((wh1, wh2) =>
                    Vector3.Distance(wh1.transform.position, transform.position)
                        .CompareTo(Vector3.Distance(wh2.transform.position, transform.position)));
            }
        }

        public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
            var warehouse = buildingDiscoverer.GetComponent<Warehouse>();
            if (warehouse != null)
            {
                _warehouses.Remove(warehouse);
                transport.RemovePath(warehouse.logistics, ConnectivityNetworks.Road);
                _warehouses.Sort((wh1, wh2) =>
                    Vector3.Distance(wh1.transform.position, transform.position)
                        .CompareTo(Vector3.Distance(wh2.transform.position, transform.position)));
            }
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            // A queued request stays valid only while a road path to the current nearest warehouse
            // exists and its reservations can still be made. With no warehouse registered it is
            // invalid.
            return canSend && transport.HasPath(targetWarehouse.logistics, ConnectivityNetworks.Road) && request.CanReserve(out _, out _);
        }
    }
}

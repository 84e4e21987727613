/*
 * Contract for a building that trades products with warehouses. It reports which products it needs
 * and in what amounts, whether it may push or pull, and its cycle count. It also exposes the
 * warehouses in range, the closest, manual and assigned warehouse, and its logistics and transport
 * parts. Products arrive through AcquireProduct. Path lookups to and from the warehouse return
 * success as a bool with the path in an out list, and dispatch cost can be predicted for a given
 * network and destination.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IWarehouseClient
    {
        bool canUseProductDistributor { get; }
        
        bool canPush { get; }
        bool canPull { get; }

        int cycles { get; set; }
        bool infiniteCycles { get; }

        /// <summary>
        /// This is called when a product arrives to the actor.
        /// </summary>
        void AcquireProduct(Warehouse warehouse, ProductDefinition product, int amount);

        ReadOnlyList<Product> GetNeededProducts();
        int CountNeededAmount(ProductDefinition product, IActor actor);
        bool hasAllNeededProducts { get; }

        Warehouse closestWarehouse { get; }
        Warehouse manualTarget { get; }
        bool autoWarehousePush { get; }
        Building building { get; }
        BuildingTransportManager transport { get; }
        ReadOnlyList<Warehouse> warehousesInRange { get; }
        BuildingLogistics logistics { get; }
        Warehouse warehouse { get; set; }
        bool TryGetPathToWarehouse(out List<int> path);
        bool TryGetPathFromWarehouse(out List<int> path);
        float GetPredictedVehicleDispatchCost(NetworkManager network, BuildingLogistics destination);
    }
}

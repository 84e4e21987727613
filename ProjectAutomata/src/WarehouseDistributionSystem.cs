/*
 * Runs automatic deliveries from warehouses to their pull clients, one unit per request. Once the
 * world is ready, the BuildingManager supplies the list of warehouses and a saved timestamp for
 * each warehouse client. A FlexibleIntervalUpdater calls DistributeProducts for each warehouse.
 * Each call gathers, per product, requests from enabled, road-connected clients that the warehouse
 * accepts and that still need the product, sorts them with RequestComparer and hands out units
 * while stock lasts. A counter advances whenever UpdateElements returns false and is stamped on
 * each client served, so clients served longer ago rank earlier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class WarehouseDistributionSystem : MonoBehaviour, IWorldReadyListener
    {
        #region Classes

        /// <summary>
        /// Saves each client as its mapped id followed by its last-delivery timestamp.
        /// </summary>
        [SavegameSpecialSerialized]
        public class ClientTimestamps : SavegameDictionary<IWarehouseClient, ulong>
        {
            protected override void SerializeKeyValue(System.IO.BinaryWriter writer,
                KeyValuePair<IWarehouseClient, ulong> kvp)
            {
                GuidMapper.instance.Write(writer, kvp.Key);
                writer.Write(kvp.Value);
            }

            protected override bool DeserializeKeyValue(System.IO.BinaryReader reader,
                out KeyValuePair<IWarehouseClient, ulong> kvp)
            {
                ulong time;
                IWarehouseClient client;
                GuidMapper.instance.TryRead(reader, out client);
                time = reader.ReadUInt64();
                kvp = new KeyValuePair<IWarehouseClient, ulong>(client, time);
                // Reports failure when the client id cannot be resolved. The time is still read
                // first, so the stream position moves on to the next entry.
                return client != null;
            }
        }

        #endregion

        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag shopTag;

        private float _lastUpdateStart;

        /// <summary>
        /// Passed by value to the updater in Awake, so changing it later does not affect that
        /// updater.
        /// </summary>
        [SerializeField] private float _udpateInterval = 0.1f;
        private List<Warehouse> _warehouses = new List<Warehouse>();

        /// <summary>
        /// Scratch data for one call: cleared at the start of DistributeProducts and filled with
        /// pooled lists that are returned after distribution.
        /// </summary>
        private Dictionary<ProductDefinition, List<ProductRequest>> _productToRequests =
            new Dictionary<ProductDefinition, List<ProductRequest>>();

        /// <summary>
        /// Caches the warehouse's stock of each product for one call: read once, then reduced by
        /// one for each unit handed out.
        /// </summary>
        private Dictionary<ProductDefinition, int> _warehouseAmount = new Dictionary<ProductDefinition, int>();

        [SavegameSerialized] private ClientTimestamps _clientTimestamp = new ClientTimestamps();
        private FlexibleIntervalUpdater<Warehouse> _warehouseUpdater;

        /// <summary>
        /// Advanced in Update; it counts update passes, not time.
        /// </summary>
        [SavegameSerialized] private ulong _distributionTimestamp;

        /// <summary>
        /// One comparer is shared by all sorts. Its warehouse field is set before each sort.
        /// </summary>
        private RequestComparer _comparer = new RequestComparer();

        #region Event handlers

        /// <summary>
        /// A client gets timestamp 0 the first time it is seen, which places it before any served
        /// client when the earlier tie-breaks are equal. If the building has no client component,
        /// or its client already has a timestamp, it is checked for a Warehouse instead.
        /// </summary>
        void OnBuildingRegistered(Building building)
        {
            IWarehouseClient asClient = building.GetComponent<IWarehouseClient>();
            if (asClient != null && !_clientTimestamp.ContainsKey(asClient))
            {
                _clientTimestamp[asClient] = 0L;
            }
            else
            {
                Warehouse asWarehouse = building.GetComponent<Warehouse>();
                if (asWarehouse)
                {
                    _warehouses.Add(asWarehouse);
                }
            }
        }

        /// <summary>
        /// Mirrors registration: removes a client's timestamp, or removes a non-client building's
        /// Warehouse from the list.
        /// </summary>
        void OnBuildingDestroyed(Building building)
        {
            IWarehouseClient asClient = building.GetComponent<IWarehouseClient>();
            if (asClient != null)
            {
                _clientTimestamp.Remove(asClient);
            }
            else
            {
                Warehouse asWarehouse = building.GetComponent<Warehouse>();
                if (asWarehouse)
                {
                    _warehouses.Remove(asWarehouse);
                }
            }
        }

        #endregion

        private void DistributeProducts(Warehouse warehouse)
        {
            // Buildings the user has disabled are skipped, as the warehouse here and as clients
            // below.
            if (!warehouse.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
            {
                return;
            }

            _comparer.warehouse = warehouse;
            var roadNetwork = ConnectivityNetworks.Road;

            _productToRequests.Clear();
            _warehouseAmount.Clear();
            // Returns a pooled list in the sorted pull order. It goes back to the pool once the
            // requests are built.
            var clients = warehouse.GetClients(Warehouse.Operation.PULL);

            foreach (var client in clients)
            {
                if (!client.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                {
                    continue;
                }

                // A client with no road path is skipped this round. If ContainsPathTo reports no
                // path either, one is added through AddPath.
                if (!client.transport.HasPath(warehouse.logistics, roadNetwork))
                {
                    if (!client.transport.ContainsPathTo(warehouse.logistics, roadNetwork))
                    {
                        client.transport.AddPath(warehouse.logistics, roadNetwork);
                    }

                    continue;
                }

                var isShop = client.building.HasTag(shopTag);

                foreach (var product in client.GetNeededProducts())
                {
                    if (!warehouse.AcceptsPull(client.building, product.definition))
                        continue;

                    // A client gets no request when its needed amount, counted for the warehouse's
                    // owner, is zero or less.
                    if (client.CountNeededAmount(product.definition, warehouse.building.GetOwner()) <= 0)
                    {
                        continue;
                    }

                    int warehouseProductAmount;
                    if (!_warehouseAmount.TryGetValue(product.definition, out warehouseProductAmount))
                    {
                        // Stock is read from storage once per product per call. Later clients use
                        // the cached value, which the delivery loop reduces.
                        warehouseProductAmount = warehouse.storage.Count(product.definition);
                        _warehouseAmount[product.definition] = warehouseProductAmount;
                    }

                    // Check if the requested product is available
                    if (warehouseProductAmount <= 0)
                    {
                        continue;
                    }

                    // Check available storage of requester.
                    // We only check once, since only on available pair is needed later.
                    int storedAmount = client.building.storage.Count(product.definition);

                    //Нужно для того, чтобы отправлять все продукты, указанные в рецепте.
                    List<ProductRequest> requests;
                    if (!_productToRequests.TryGetValue(product.definition, out requests))
                    {
                        requests = ListPool<ProductRequest>.Get();
                        _productToRequests[product.definition] = requests;
                    }

                    // Every pull client needs a timestamp entry from OnBuildingRegistered; the
                    // indexer throws if the client has none.
                    requests.Add(new ProductRequest(client, storedAmount, _clientTimestamp[client], isShop));
                    // Check requests for one product, to find the client, which has minimal available storage and most time since last transfer.
                }
            }

            ListPool<IWarehouseClient>.Return(clients);

            // Send products to requesters
            foreach (var productToRequestPair in _productToRequests)
            {
                ProductDefinition product = productToRequestPair.Key;
                List<ProductRequest> requests = productToRequestPair.Value;
                // Sort order, for example under SHOPS_PLUS: shops first, then clients without all
                // needed products, then fewer stored units, then the older timestamp.
                requests.Sort(_comparer);
                var wasShop = false;

                foreach (var request in requests)
                {
                    // Under SHOPS_PLUS, serving a shop sets the flag and the first non-shop after
                    // it ends the loop. Non-shops therefore get units only when no shop requested
                    // this product. USERS_PLUS works the same way with non-shops first, and other
                    // modes never set the flag. Example: SHOPS_PLUS, requests [shop, shop,
                    // factory], stock 5 → each shop gets one unit and the factory gets none.
                    if (warehouse.awhPullMode == Warehouse.AwhPullMode.SHOPS_PLUS && request.isShop ||
                        warehouse.awhPullMode == Warehouse.AwhPullMode.USERS_PLUS && !request.isShop)
                    {
                        wasShop = true;
                    }
                    else if (wasShop)
                    {
                        break;
                    }

                    // Each request receives exactly one unit per call. With stock 2 and three
                    // requests, the first two are served and the loop stops.
                    request.client.AcquireProduct(warehouse, product, 1);
                    // Stamping the current counter places this client behind others with the same
                    // stored amount next time.
                    _clientTimestamp[request.client] = _distributionTimestamp; // Used to prioritize sparred distribution

                    _warehouseAmount[product] -= 1; // Reduce available products

                    // If no product left, stop distribution
                    if (_warehouseAmount[product] <= 0)
                    {
                        break;
                    }
                }

                // The list goes back to the pool here. The dictionary still refers to it until the
                // next Clear, but nothing reads it before then.
                ListPool<ProductRequest>.Return(requests);
            }
        }

        #region MonoBehaviour functions

        void Awake()
        {
            _warehouseUpdater = new FlexibleIntervalUpdater<Warehouse>(_udpateInterval, _warehouses, DistributeProducts);
        }

        void Update()
        {
            // The counter advances only when UpdateElements returns false, so all deliveries
            // between two advances share one timestamp.
            if (!_warehouseUpdater.UpdateElements())
            {
                _distributionTimestamp++;
            }
        }

        #endregion

        #region IWorldReadyListener implementation

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Buildings that already exist are registered by hand after subscribing, so warehouses
            // and clients built before this point are included.
            ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered += OnBuildingRegistered;
            ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;

            foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
            {
                OnBuildingRegistered(building);
            }
        }

        #endregion

        /// <summary>
        /// Orders requests by the warehouse's mode comparison first, then puts clients with
        /// hasAllNeededProducts false first. Fewer stored units come next, then the smaller, older
        /// timestamp. Requests equal on all four compare as 0.
        /// </summary>
        private class RequestComparer : IComparer<ProductRequest>
        {
            public Warehouse warehouse;

            public int Compare(ProductRequest request, ProductRequest otherRequest)
            {
                var clientComp = warehouse.ClientPullComparison(request.client, otherRequest.client);
                if (clientComp != 0)
                {
                    return clientComp;
                }

                bool firstHasAllNeeded = request.client.hasAllNeededProducts;
                bool secondHasAllNeeded = otherRequest.client.hasAllNeededProducts;

                //Отдаём ближайшему, который может принять
                if (firstHasAllNeeded && !secondHasAllNeeded)
                {
                    return 1;
                }

                if (!firstHasAllNeeded && secondHasAllNeeded)
                {
                    return -1;
                }

                //Если оба имеют все требуемые, то отдаём первому, где меньше продуктов или который ранее получил данный продукт.
                if (request.storedAmount > otherRequest.storedAmount)
                {
                    return 1;
                }

                if (request.storedAmount < otherRequest.storedAmount)
                {
                    return -1;
                }

                return request.timestamp.CompareTo(otherRequest.timestamp);
            }
        }

        /// <summary>
        /// Records one client's request for one product. The stored count and timestamp are
        /// captured when the request is built and do not change during the sort.
        /// </summary>
        private struct ProductRequest
        {
            public readonly IWarehouseClient client;
            public readonly int storedAmount;
            public readonly ulong timestamp;
            public readonly bool isShop;

            public ProductRequest(IWarehouseClient client, int storedAmount, ulong timestamp, bool isShop)
            {
                this.client = client;
                this.storedAmount = storedAmount;
                this.timestamp = timestamp;
                this.isShop = isShop;
            }
        }
    }
}

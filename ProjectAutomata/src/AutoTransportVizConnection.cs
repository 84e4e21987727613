using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// A predicted recurring transport between a warehouse and one of its clients: a push carries
    /// the product from the client to the warehouse, a pull from the warehouse to the client.
    /// </summary>
    public class AutoTransportVizConnection : ITransportVizConnection
    {
        private readonly Warehouse _warehouse;
        private readonly IWarehouseClient _client;
        private readonly bool _push;

        /// <summary>
        /// incoming is seen from the shown building, the warehouse when isWarehouse is set and the
        /// client otherwise.
        /// </summary>
        public AutoTransportVizConnection(Warehouse warehouse, IWarehouseClient client, ProductDefinition definition, bool incoming, bool isWarehouse)
        {
            _warehouse = warehouse;
            _client = client;
            productDefinition = definition;
            isIncoming = incoming;
            _push = incoming == isWarehouse;
        }

        public bool isIncoming { get; }

        public bool isActive => _warehouse && _client.building;

        public List<int> path
        {
            get
            {
                if (!isActive)
                {
                    return null;
                }

                List<int> tiles;
                bool found = _push
                    ? _client.transport.TryGetPath(_warehouse.logistics, ConnectivityNetworks.Road, out tiles)
                    : _client.transport.TryGetPathFrom(_warehouse.logistics, ConnectivityNetworks.Road, out tiles);
                return found ? tiles : null;
            }
        }

        public ILogisticsUser origin => _push ? _client.logistics : _warehouse.logistics;

        public ILogisticsUser destination => _push ? _warehouse.logistics : _client.logistics;

        public bool pathForward => true;

        public ProductDefinition productDefinition { get; }
    }
}

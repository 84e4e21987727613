using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// The route of a manual destination slot, from its building to the slot's destination.
    /// </summary>
    public class ManualTransportVizConnection : ITransportVizConnection
    {
        private readonly ManualDestinationSlot _slot;

        public ManualTransportVizConnection(ManualDestinationSlot slot, bool incoming)
        {
            _slot = slot;
            isIncoming = incoming;
        }

        public bool isIncoming { get; }

        public bool isActive => _slot.hasValidDestinationAndProduct;

        /// <summary>
        /// The cached road path of the slot's transport, or null while none is known.
        /// </summary>
        public List<int> path
        {
            get
            {
                if (!_slot.destination)
                {
                    return null;
                }

                var manager = _slot.destinationManager;
                return manager.GetTransportForSlot(_slot).TryGetPath(manager.GetDestinationForSlot(_slot), manager.GetNetworkForSlot(_slot), out List<int> tiles)
                    ? tiles
                    : null;
            }
        }

        public ILogisticsUser origin => _slot.origin;

        public ILogisticsUser destination => _slot.destination;

        public bool pathForward => true;

        public ProductDefinition productDefinition => _slot.product;
    }
}

using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// One transport link that is drawn for a building.
    /// </summary>
    public interface ITransportVizConnection
    {
        /// <summary>
        /// destination -> this building is the destination of the request
        /// </summary>
        bool isIncoming { get; }

        /// <summary>
        /// The connection should be rendered this frame
        /// </summary>
        bool isActive { get; }

        /// List of tiles the vehicle in this transport is reserving for the duration of the transport
        List<int> path { get; }

        ILogisticsUser origin { get; }
        ILogisticsUser destination { get; }

        /// <summary>
        /// Tells which way the path list runs.
        /// </summary>
        bool pathForward { get; }

        ProductDefinition productDefinition { get; }
    }
}

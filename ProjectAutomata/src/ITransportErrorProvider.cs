/*
 * Reports whether transport errors exist and lists them, optionally into a supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface ITransportErrorProvider
    {
        bool hasErrors { get; }

        List<TransportError> GetTransportErrors(List<TransportError> preAlloc = null);
    }
}

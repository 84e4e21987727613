/*
 * Single hook that returns a TransportPriority override.
 */
namespace ProjectAutomata
{
    public interface ITransportPriorityOverride
    {
        TransportPriority GetTransportPriority();
    }
}

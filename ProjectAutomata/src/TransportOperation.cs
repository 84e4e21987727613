/*
 * Whether a transport delivers to a target or picks up from it.
 */
namespace ProjectAutomata
{
    public enum TransportOperation
    {
        DELIVER_TO,
        PICKUP_FROM
    }
}

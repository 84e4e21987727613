/*
 * Whether a world event triggers automatically or manually.
 */
namespace ProjectAutomata
{
    public enum WorldEventTriggerMode
    {
        AUTO,
        MANUAL
    }
}

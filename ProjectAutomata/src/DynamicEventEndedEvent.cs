/*
 * Carries the dynamic world event that has just ended, as the payload of an event.
 */
namespace ProjectAutomata
{
    public struct DynamicEventEndedEvent
    {
        public DynamicEventEndedEvent(DynamicWorldEvent dynamicWorldEvent) { this.dynamicWorldEvent = dynamicWorldEvent; }
        public DynamicWorldEvent dynamicWorldEvent;
    }
}

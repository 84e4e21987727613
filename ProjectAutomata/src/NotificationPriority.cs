/*
 * Notification priorities in ascending order, from Low at 0 to Critical at 3.
 */
namespace ProjectAutomata
{
    public enum NotificationPriority
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Critical = 3
    }
}

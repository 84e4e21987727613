/*
 * Completes when a notification for the configured world event is opened. Activation resets the
 * flag and subscribes to the event dispatcher, and each opened-notification event updates the
 * flag. Polling reads the flag, and completion unsubscribes.
 */
namespace ProjectAutomata
{
    [TutorialObjectiveName("World Event Notification Opened")]
    public class WorldEventNotificationOpenedTutorialObjective : TutorialObjective
    {
        public StaticWorldEventData eventData;

        private bool _completed;

        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            _completed = false;
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<WorldEventNotificationOpenedEvent>(this, CheckOpenedEvent);
        }

        public override void OnCompleted()
        {
            // The dispatcher instance is checked before unsubscribing, since it may no longer
            // exist.
            if (ManagerBehaviour<EventDispatcher>.instance)
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<WorldEventNotificationOpenedEvent>(this);
            base.OnCompleted();
        }

        public override bool PollObjectiveCompleted()
        {
            return _completed;
        }

        private void CheckOpenedEvent(WorldEventNotificationOpenedEvent e)
        {
            // Each event overwrites the flag, so a later event for another world event clears a
            // match that has not been polled yet.
            _completed = e.eventData == eventData;
        }
    }
}

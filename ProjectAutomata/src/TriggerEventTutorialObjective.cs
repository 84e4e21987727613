/*
 * On activation, triggers the configured static world event for the active actor's world events.
 * It then completes on the first poll, without waiting for the event to play out.
 */
namespace ProjectAutomata
{
    [TutorialObjectiveName("Trigger World Event")]
    public class TriggerEventTutorialObjective : TutorialObjective
    {
        public StaticWorldEventData eventData;

        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();

            var eventManager = ManagerBehaviour<WorldEventManager>.instance;
            eventManager.TriggerStaticEvent(eventData, Player.activeActor.worldEvents);
        }

        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

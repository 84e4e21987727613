/*
 * Settlement component that holds at most one running PR and marketing event. It counts the event
 * down once per day end and reverts it when the count runs out. It subscribes to day ends only
 * after the tech tree has initialized, and at that point it re-applies any event loaded from a
 * savegame. It raises events on activation and deactivation, and it blocks settlement reset while
 * an event runs.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class PrAndMarketingEventSource : SettlementBehaviour, ISettlementResetAndSpawnListener
    {
        public NotificationSpecification notificationSpecification;
        [SavegameSerialized]
        private PrAndMarketingEvent _activeEvent;
        [SavegameSerialized]
        private IActor _targetedActor;
        [SavegameSerialized]
        private int _daysToEventConclusion;

        public PrAndMarketingEvent activeEvent => _activeEvent;

        public bool hasEvent => activeEvent != null;

        public IActor targetedActor => _targetedActor;

        public int daysToEventConclusion => _daysToEventConclusion;

        /// <summary>
        /// Throws if an event is already running. Events with a duration of zero or less are
        /// applied and announced but not stored, so Tick never reverts them.
        /// </summary>
        public void ActivateEvent(PrAndMarketingEvent activeEvent, IActor targetedActor)
        {
            if (_activeEvent != null)
                throw new InvalidOperationException();

            if (activeEvent.duration > 0)
            {
                _activeEvent = activeEvent;
                _targetedActor = targetedActor;
                // Counted in day ends: a duration of 2 gives 60 ticks.
                _daysToEventConclusion = 30 * _activeEvent.duration;
            }

            activeEvent.Apply(settlement, targetedActor, false);
            onEventActivatedEvent?.Invoke(activeEvent, settlement, targetedActor);

            // Only events aimed at the active player create a notification, which is placed at the
            // region's regional building.
            if (targetedActor == Player.activeActor)
            {
                NotificationManager.instance.AddNotification(notificationSpecification, settlement.region.regionalBuilding,
                    activeEvent.GetFormattedDescription(settlement));
            }
        }

        public event Action<PrAndMarketingEvent, Settlement, IActor> onEventActivatedEvent;
        public event Action<PrAndMarketingEvent, Settlement, IActor> onEventDeactivatedEvent;

        private void Tick()
        {
            if (_activeEvent == null)
                return;

            // The counter is decremented before the check, so with 60 days left the event is
            // reverted on the 60th day end after activation.
            if (--_daysToEventConclusion <= 0)
            {
                _activeEvent.Revert(settlement, _targetedActor);
                onEventDeactivatedEvent?.Invoke(_activeEvent, settlement, _targetedActor);
                _activeEvent = null;
                _targetedActor = null;
            }
        }

        private void OnDayEnd(GameDate gd)
        {
            Tick();
        }

        private void OnTechTreeInitialized(TechTreeManager techTreeManager, bool isLoadedFromSavegame)
        {
            // Unsubscribing here makes the handler run only once.
            techTreeManager.initialized -= OnTechTreeInitialized;
            Initialize(techTreeManager, isLoadedFromSavegame);
        }

        private void Initialize(TechTreeManager techTreeManager, bool isLoadedFromSavegame)
        {
            // Apply gets isLoadedFromSavegame true here, so only effects marked applyOnLoad are
            // re-applied.
            if (isLoadedFromSavegame && _activeEvent != null && _targetedActor != null)
            {
                var settlementName = settlement.settlementName;
                var actorName = _targetedActor.actorName;
                Debug.Log($"Re-applying PR & Marketing event of '{settlementName}' to '{actorName}'.");
                _activeEvent.Apply(settlement, _targetedActor, isLoadedFromSavegame);
            }

            TimeManager.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when no TimeManager instance exists.
            if (TimeManager.instance != null)
                TimeManager.instance.onDayEnd -= OnDayEnd;
        }

        protected override void Awake()
        {
            base.Awake();
            TechTreeManager.instance.initialized += OnTechTreeInitialized;
        }

        /// <summary>
        /// Reports why a settlement reset is refused while an event runs.
        /// </summary>
        public bool CanResetAndSpawn(out string error)
        {
            if (_activeEvent != null)
            {
                error = "A PR & Marketing event is active";
                return false;
            }

            error = null;
            return true;
        }

        public void ResetAndSpawn(int population)
        {
        }
    }
}

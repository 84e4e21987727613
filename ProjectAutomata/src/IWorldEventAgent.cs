/*
 * Actor component, saved with the game, that tracks world events. It activates and ends events,
 * singly or by a predicate, and lists the active static and dynamic ones. It applies static
 * effects, also while loading a savegame, and monthly effects. It raises eventActivated and
 * eventEnded, and canAcceptEvents gates whether it takes new events.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public interface IWorldEventAgent : IActorComponent
    {
        bool ActivateEvent( WorldEventBase e );
        IEnumerable<StaticWorldEvent> GetActiveStaticEvents();
        IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents();
        bool HasEvent( WorldEventBase e );
        void EndEvent( WorldEventBase e );
        void EndAllWithCondition( Predicate<WorldEventBase> condition );
        void ApplyEventEffect( StaticWorldEvent e, bool isLoadingSavegame = false );
        void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect);
        float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffectData effectData);

        event Action<WorldEventBase> eventActivated;
        event Action<WorldEventBase> eventEnded;
        bool canAcceptEvents { get; }
    }
}

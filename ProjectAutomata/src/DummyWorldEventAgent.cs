/*
 * Implements the world-event agent contract as an inert agent. It reports that it can accept
 * events, but activation is refused and no event is ever held. Ending and effect calls do nothing,
 * and both active-event queries return empty collections. Money amounts from effect data pass
 * through unmodified, and neither declared event is raised by this code.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class DummyWorldEventAgent : ActorComponent, IWorldEventAgent
    {
        /// <summary>
        /// An empty array, so GetActiveStaticEvents returns a non-null, empty sequence without
        /// allocating on each call.
        /// </summary>
        private StaticWorldEvent[] _activeEvents = new StaticWorldEvent[0];

        public bool canAcceptEvents => true;
        public event Action<WorldEventBase> eventActivated;
        public event Action<WorldEventBase> eventEnded;

        public bool ActivateEvent(WorldEventBase e)
        {
            return false;
        }
        
        public IEnumerable<StaticWorldEvent> GetActiveStaticEvents()
        {
            return _activeEvents;
        }
        
        public bool HasEvent(WorldEventBase e)
        {
            return false;
        }


        public void EndEvent(WorldEventBase e)
        {
        }

        public void EndAllWithCondition(Predicate<WorldEventBase> condition)
        {
            
        }

        public void ApplyEventEffect(StaticWorldEvent e, bool isLoadingSavegame = false)
        {
            
        }

        public void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect)
        {
            
        }

        public float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffectData effectData)
        {
            // No modifier is applied; for example, a moneyAmount of 500 comes back as 500.
            return effectData.moneyAmount;
        }

        public IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents()
        {
            return new List<DynamicWorldEvent>();
        }
    }
}

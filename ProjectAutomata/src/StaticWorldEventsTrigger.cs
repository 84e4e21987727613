/*
 * Creates static world events from their data and hands them to an agent. An event is made either
 * from a given data entry on demand or from random data for the current month. Creation goes
 * through WorldEventCreator. In the random path, events the agent already has, and events whose
 * creation throws, are returned through RecycleEvent.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class StaticWorldEventsTrigger : WorldEventsTrigger<StaticWorldEventData, StaticWorldEvent>
    {
        public override bool TriggerEvent(StaticWorldEventData data, IWorldEventAgent agent)
        {
            return TriggerEvent(data, agent, null);
        }

        /// <summary>
        /// Returns false when creation yields null; otherwise it returns whatever the agent's
        /// ActivateEvent reports.
        /// </summary>
        public override bool TriggerEvent(StaticWorldEventData data, IWorldEventAgent agent, WorldEventCreationParams parameters)
        {
            var worldEvent = WorldEventCreator.CreateStaticEvent(data, agent.actor, parameters);
            if (worldEvent == null)
            {
                Debug.LogErrorFormat("Cannot trigger event '{0}', data is null", data.eventName);
                return false;
            }

            return agent.ActivateEvent(worldEvent);
        }

        protected override StaticWorldEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent)
        {
            // Allows up to 10 draws. A null creation, or an event the agent already has according
            // to HasEvent, uses up a draw and retries. After 10 failed draws the result is null.
            int attempts = 10;
            while (attempts-- > 0)
            {
                // The month's list is read again on each attempt, and an empty list ends the
                // search at once with null.
                var eventList = _eventDataByMonth[gameDate.Month];
                if (eventList.Count == 0)
                {
                    Debug.LogWarningFormat("No events defined for month {0}.", gameDate.Month);
                    return null;
                }

                StaticWorldEventData data = null;
                StaticWorldEvent worldEvent = null;
                try
                {
                    // Random.Range with int arguments leaves out the upper bound, so the index
                    // always falls in 0..Count-1.
                    data = eventList[UnityEngine.Random.Range(0, eventList.Count)];
                    worldEvent = WorldEventCreator.CreateStaticEvent(data, agent.actor);

                    if (worldEvent == null)
                    {
                        continue;
                    }

                    if (agent.HasEvent(worldEvent))
                    {
                        WorldEventCreator.RecycleEvent(worldEvent);
                        continue;
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogErrorFormat("Exception while creating event '{0}': {1}.", data.eventName, exception);
                    // An exception ends the search outright instead of using the remaining
                    // attempts.
                    WorldEventCreator.RecycleEvent(worldEvent);

                    return null;
                }
                return worldEvent;
            }

            return null;
        }
    }
}

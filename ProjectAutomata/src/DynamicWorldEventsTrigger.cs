/*
 * Creates dynamic world events, either on request or by random monthly selection. TriggerEvent
 * builds and initializes an event from the given data and skips the catalyst check only when the
 * creation parameters force it. It picks a random region when none is given, offers the event to
 * the agent and returns the parameters to their pool. GetRandomEvent makes up to ten draws from
 * the current month's list, discarding candidates whose catalysts are missing, that the agent
 * already has, or that an objective-specific rule forbids. Those rules keep delivery objectives
 * clear of active contracts and of same-region deliveries, require an owned building for
 * efficiency objectives, and allow only one research objective at a time.
 */
using System;

namespace ProjectAutomata
{
    public class DynamicWorldEventsTrigger : WorldEventsTrigger<DynamicWorldEventData, DynamicWorldEvent>
    {
        public override bool TriggerEvent(DynamicWorldEventData data, IWorldEventAgent agent)
        {
            return TriggerEvent(data, agent, null);
        }

        public override bool TriggerEvent(DynamicWorldEventData data, IWorldEventAgent agent, WorldEventCreationParams creationParams)
        {
            // Takes default parameters from the pool when the caller passes none. On success the
            // parameters are recycled below, including ones the caller supplied, so the caller
            // must not keep using them; the catalyst-failure return skips the recycle.
            if (creationParams == null) creationParams = WorldEventCreationParams.GetFromPool();

            if (!creationParams.forceEvent && !WorldEventCatalystsChecker.PlayerHasAllNeededCatalysts(data))
            {
                UnityEngine.Debug.LogWarning($"Cannot trigger event '{data.eventName}'. Actor doesn't have all catalysts.");
                return false;
            }
            var ev = new DynamicWorldEvent();

            var reg = creationParams.region;
            // An explicit region wins. Otherwise a region is drawn without requiring player
            // buildings, unlike the random path below, which passes true.
            if (reg == null) reg = WorldEventCreator.GetRandomRegion(onlyWithPlayerBuildings: false);

            UnityEngine.Debug.Log("Initializing dynamic event: '" + data.eventName + "'.");
            ev.Initialize(data, data.durationInDays, reg, agent.actor);
            
            // The agent's result is not checked, so true means the event was built and offered,
            // not that the agent accepted it.
            agent.ActivateEvent(ev);
            
            WorldEventCreationParams.RecycleInPool(creationParams);
            
            return true;
        }

        protected override DynamicWorldEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent)
        {
            if (!agent.canAcceptEvents)
                return null;

            // Caps the search at ten draws. Each rejected candidate uses up one draw, and when all
            // are used up the method returns null. Draws are made with replacement, so the same
            // data can come up more than once.
            int counter = 10;

            while (counter-- > 0)
            {
                var eventDataThisMonth = _eventDataByMonth[gameDate.Month];

                // An empty month list ends the search at once instead of spending every attempt on
                // it.
                if (eventDataThisMonth.Count == 0)
                {
                    UnityEngine.Debug.LogWarning($"No dynamic events defined for month {gameDate.Month}.");
                    return null;
                }

                var worldEvent = new DynamicWorldEvent();
                DynamicWorldEventData addedDynamicEvent = null;

                try
                {
                    addedDynamicEvent = eventDataThisMonth[UnityEngine.Random.Range(0, eventDataThisMonth.Count)];
                    if (!WorldEventCatalystsChecker.PlayerHasAllNeededCatalysts(addedDynamicEvent))
                        continue;

                    // The region is drawn only among regions with player buildings. Initialization
                    // has to come before HasEvent and the objective rules, because they read the
                    // event's data, region and actor.
                    worldEvent.Initialize(addedDynamicEvent, addedDynamicEvent.durationInDays, WorldEventCreator.GetRandomRegion(true), agent.actor);
                    
                    if (agent.HasEvent(worldEvent))
                        continue;

                    if (!NewEventCanBeTriggered(worldEvent))
                        continue;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"Exception while creating event '{addedDynamicEvent.eventName}':");
                    UnityEngine.Debug.LogException(e);
                    return null;
                }
                // Reached only when every check has passed; each continue above skips this line
                // and starts the next attempt.
                return worldEvent;
            }
            return null;
        }

        private bool NewEventCanBeTriggered(DynamicWorldEvent worldEvent)
        {
            // Dispatches on the objective's runtime type; an objective that matches none of the
            // three kinds is always allowed.
            if (worldEvent.dynamicEventData.objective is SettlementDeliveryDynamicEventObjective)
            {
                return NewDeliveryObjectiveCanBeTriggered(worldEvent);
            }
            
            if (worldEvent.dynamicEventData.objective is BuildingEfficiencyDynamicEventObjective)
                return NewEfficiencyObjectiveCanBeTriggered(worldEvent);

            if (worldEvent.dynamicEventData.objective is ResearchDynamicEventObjective)
                return NewResearchObjectiveCanBeTriggered(worldEvent);

            return true;
        }

        private bool NewDeliveryObjectiveCanBeTriggered(DynamicWorldEvent worldEvent)
        {
            var objective = worldEvent.dynamicEventData.objective as SettlementDeliveryDynamicEventObjective;

            // Rejects the event if any target's filter matches a product under one of the actor's
            // active contracts, or overlaps a target of another active delivery event in the same
            // region. For example, a target that filters in a product already under contract
            // blocks the event.
            foreach (var target in objective.productTargets)
            {
                foreach (var contract in worldEvent.actor.contracts.activeContracts)
                {
                    if (target.productFilter.FilterProduct(contract.product))
                        return false;
                }

                foreach (var activeDynamicEvent in worldEvent.actor.worldEvents.GetActiveDynamicEvents())
                {
                    // Delivery events in other regions never block this one.
                    if (activeDynamicEvent.region != worldEvent.region)
                        continue;
                    
                    var activeObjective = activeDynamicEvent.dynamicEventData.objective as SettlementDeliveryDynamicEventObjective;
                    
                    if (activeObjective == null)
                        continue;

                    foreach (var activeTargets in activeObjective.productTargets)
                    {
                        if (target.productFilter.Overlaps(activeTargets.productFilter))
                            return false;
                    }
                }
            }
            return true;
        }
        
        private bool NewEfficiencyObjectiveCanBeTriggered(DynamicWorldEvent worldEvent)
        {
            var objective = worldEvent.dynamicEventData.objective as BuildingEfficiencyDynamicEventObjective;

            foreach (var b in objective.possiblePrefabs)
            {
                // One owned building of any possible prefab is enough; owning none blocks the
                // event.
                if (worldEvent.actor.buildings.Filter(b).Count > 0)
                    return true;
            }
            return false;
        }

        private bool NewResearchObjectiveCanBeTriggered(DynamicWorldEvent worldEvent)
        {
            // Research objectives are refused outright when the world's tech-tree setting is off.
            if (!ManagerBehaviour<GameParametersManager>.instance.world.techTree)
                return false;

            var objective = worldEvent.dynamicEventData.objective as ResearchDynamicEventObjective;

            // The objective is also refused when nothing is left to unlock, and, below, when any
            // research objective is already active, in any region.
            if (objective.IsEverythingUnlockedAlready(worldEvent.actor.techTree))
                return false;

            foreach (var activeDynamicEvent in worldEvent.actor.worldEvents.GetActiveDynamicEvents())
            {
                if (activeDynamicEvent.dynamicEventData.objective is ResearchDynamicEventObjective)
                    return false;
            }
            return true;
        }
    }
}

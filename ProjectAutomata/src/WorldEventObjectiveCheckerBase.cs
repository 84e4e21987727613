/*
 * Forms the base for components that each track the objective of one kind of dynamic world event.
 * A checker accepts an event only when the runtime type of the event's objective is exactly the
 * type the subclass reports. Registration records the event and links it back to the checker
 * before the subclass sets up its state. Deregistration unlinks the event and lets the subclass
 * clean up, even when the event was never recorded. A nested id struct identifies an event by
 * actor, data and region so it can serve as a dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    [LocalizedType]
    public abstract class WorldEventObjectiveCheckerBase : MonoBehaviour
    {
        [TextArea] public string statusString;

        /// <summary>
        /// Events currently registered with this checker; subclasses walk this list, for example to
        /// mark events completed.
        /// </summary>
        protected readonly List<DynamicWorldEvent> _associatedEvents = new List<DynamicWorldEvent>();

        public abstract Type GetSupportedEventObjectiveType();

        public abstract void InitializeChecker(bool isLoadedFromSavegame);

        protected abstract void InitializeEventState(DynamicWorldEvent dynamicEvent);

        protected abstract void CleanupEventState(DynamicWorldEvent dynamicEvent);

        /// <summary>
        /// One buffer reused by every call instead of allocating a new builder each time; ToString
        /// still returns a fresh string.
        /// </summary>
        private StringBuilder _statusBuilder = new StringBuilder();
        
        public string GetFullStatusString(string statusDetails)
        {
            _statusBuilder.Clear();
            _statusBuilder.Append(statusString);
            // For example, statusString "Deliver goods" with details "3/5" gives "Deliver goods
            // 3/5", while empty or null details give statusString alone.
            if (!string.IsNullOrEmpty(statusDetails))
            {
                _statusBuilder.Append(" ");
                _statusBuilder.Append(statusDetails);
            }
            return _statusBuilder.ToString();
        }

        /// <summary>
        /// Requires an exact type match, so an objective of a subclass of the supported type is not
        /// accepted.
        /// </summary>
        public bool SupportsEvent(DynamicWorldEvent dynamicEvent) => dynamicEvent.dynamicEventData.objective.GetType() == GetSupportedEventObjectiveType();

        public virtual void RegisterDynamicEvent(DynamicWorldEvent dynamicEvent)
        {
            if (SupportsEvent(dynamicEvent))
            {
                // The event is recorded and linked before the subclass initializes its state.
                _associatedEvents.Add(dynamicEvent);
                dynamicEvent.objectiveChecker = this;
                InitializeEventState(dynamicEvent);
            }
            else
                Debug.LogError(string.Format("Registering wrong dynamic event {0} ", dynamicEvent), this);
        }

        public virtual void DeregisterDynamicEvent(DynamicWorldEvent dynamicEvent)
        {
            if (!_associatedEvents.Remove(dynamicEvent))
            {
                Debug.LogError(string.Format("Trying to deregister an event that is not associated {0}", dynamicEvent), this);
            }
            // Unlinking and cleanup run even after the error, so an unrecorded event still has its
            // checker reference cleared.
            dynamicEvent.objectiveChecker = null;
            CleanupEventState(dynamicEvent);
        }

        [SavegameSpecialSerialized]
        public struct DyanmicWorldEventId : IEquatable<DyanmicWorldEventId>
        {
            [SavegameSerialized]
            public IActor actor;

            [SavegameSerialized(isGameDataEntity = true)]
            public DynamicWorldEventData data;

            [SavegameSerialized]
            public Region region;
            
            public DyanmicWorldEventId(DynamicWorldEvent dynamicWorldEvent)
            {
                this.actor = dynamicWorldEvent.actor;
                this.data = dynamicWorldEvent.GetData<DynamicWorldEventData>();
                this.region = dynamicWorldEvent.region;
            }

            public bool Equals(DyanmicWorldEventId other)
            {
                return other.actor == this.actor && other.data == this.data && other.region == this.region;
            }

            public override int GetHashCode()
            {
                // Combines the three hashes with a 17/23 multiply-add, which requires all three
                // fields to be non-null.
                return ((+17 * 23 + actor.GetHashCode()) * 23 + data.GetHashCode()) * 23 + region.GetHashCode();
            }
        }
    }
}

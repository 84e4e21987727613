/*
 * Models a dynamic world event whose lifetime ends when its objective is marked completed or when
 * its duration counter runs out. StartEvent registers the event with the objective manager, and
 * SetCompleted is called from outside once the objective is met. ApplyEventEffects then chooses
 * and triggers a follow-up static event and deregisters the event. Equality and hashing rest only
 * on the event data, so two events built from the same data compare equal whatever their region or
 * actor.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class DynamicWorldEvent : WorldEventBase, IEquatable<DynamicWorldEvent>
    {
        public WorldEventObjectiveCheckerBase objectiveChecker;
        
        public bool completed { get; private set; }
        
        public DynamicWorldEventData dynamicEventData => GetData<DynamicWorldEventData>();

        /// <summary>
        /// Null when the objective does not implement ITargetedObjective.
        /// </summary>
        public Building targetBuilding => (dynamicEventData.objective as ITargetedObjective)?.GetTargetBuilding(this);

        public override void Initialize(WorldEventDataBase data, int duration, Region region, IActor actor)
        {
            base.Initialize(data, duration, region, actor);
            // Resets completion so that an instance initialized again starts unfinished.
            completed = false;
        }

        public void SetCompleted()
        {
            completed = true;
        }

        public override bool IsEventEnded()
        {
            // Each call uses up one unit of _duration as a side effect; for example, with
            // _duration at 3 and no completion, successive calls return false, false, true. When
            // the event is completed, the check short-circuits and the counter is left untouched.
            return completed || --_duration <= 0;
        }

        public void StartEvent()
        {
            ManagerBehaviour<WolrdEventObjectiveManager>.instance.RegisterDynamicEvent(this);
        }

        /// <summary>
        /// Completion picks the POSITIVE follow-up event and failure picks the NEGATIVE one; either is
        /// forced past catalyst checks. The objective manager always deregisters the event, even
        /// when there is no follow-up.
        /// </summary>
        public void ApplyEventEffects()
        {
            var dynamicEffectType = completed ? DynamicWorldEventData.DynamicEffectType.POSITIVE : DynamicWorldEventData.DynamicEffectType.NEGATIVE;

            var eventData = dynamicEventData.GetEvent(dynamicEffectType);

            if (eventData != null)
            {
                var param = WorldEventCreationParams.GetFromPool();
                
                param.modifierMult = dynamicEventData.GetEffectModifier(dynamicEffectType);
                param.durationMult = dynamicEventData.GetDurationModifier(dynamicEffectType);
                param.additionalEffects = dynamicEventData.GetAddionalEffects(dynamicEffectType).ToArray();
                param.forceEvent = true;
                
                ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventData, Player.activeActor.worldEvents, param);
            }
            ManagerBehaviour<WolrdEventObjectiveManager>.instance.DeregisterDynamicEvent(this);
        }

        public int NeededProductAmount(ProductDefinition definition)
        {
            ProductTargetDynamicEventObjective objective = GetObjective<ProductTargetDynamicEventObjective>();

            // Relies on the objective's boolean conversion, so a missing objective, or one of
            // another type (the cast gives null), yields 0.
            return objective == false ? 0 : objective.NeededProduct(this, definition);
        }

        public T GetObjective<T>() where T : DynamicEventObjective
        {
            // Null when the objective is not of type T.
            return dynamicEventData.objective as T;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DynamicWorldEvent);
        }

        public bool Equals(DynamicWorldEvent other)
        {
            // Requires a non-null other, since other.data is read directly; region and actor play
            // no part in the comparison.
            return other.data == data;
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only the data, so events from the same data fall into one
            // hash-set entry.
            return data.GetHashCode();
        }
    }
}

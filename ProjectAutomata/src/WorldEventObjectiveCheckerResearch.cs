/*
 * Counts tech tree unlocks that match each active research objective and completes events once
 * their count reaches the target amount. ResearchData for each event is created in
 * InitializeEventState and removed in CleanupEventState, keyed by DyanmicWorldEventId. The
 * Unlocked handler is subscribed to the active player's tech tree. It first increments every
 * matching counter and then checks all associated events. Savegames store the dictionary as two
 * parallel lists, which AfterSavegameLoad joins back into pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveCheckerResearch : WorldEventObjectiveCheckerBase
    {
        private Dictionary<DyanmicWorldEventId, ResearchData> _reseachData = new Dictionary<DyanmicWorldEventId, ResearchData>();

        [SavegameSerialized] private List<DyanmicWorldEventId> _serializedIds;
        [SavegameSerialized] private List<ResearchData> _serializedData;

        public override Type GetSupportedEventObjectiveType()
        {
            return typeof(ResearchDynamicEventObjective);
        }

        public override void InitializeChecker(bool isLoadedFromSavegame)
        {
            // Only the active player's unlocks arrive here, and the handler applies them to every
            // tracked event whatever that event's actor.
            Player.activeActor.techTree.onUnlocked += Unlocked;
        }

        protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
        {
            _reseachData.Remove(new DyanmicWorldEventId(dynamicEvent));
        }

        protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
        {
            DyanmicWorldEventId id = new DyanmicWorldEventId(dynamicEvent);
            // An event that is initialised again keeps the progress it already has.
            if (!_reseachData.ContainsKey(id))
            {
                ResearchData data = new ResearchData
                {
                    objective = dynamicEvent.GetObjective<ResearchDynamicEventObjective>(),
                    researchedUnlocks = 0
                };

                _reseachData.Add(id, data);
            }
        }

        public int GetResearchCount(DynamicWorldEvent dynEvent)
        {
            if (_reseachData.TryGetValue(new DyanmicWorldEventId(dynEvent), out ResearchData data))
            {
                return data.researchedUnlocks;
            }

            return 0;
        }

        private void Unlocked(TechTreeUnlock unlock)
        {
            // Each unlock adds at most 1 per event, so an objective that needs 3 completes on the
            // third matching unlock.
            foreach (var data in _reseachData)
            {
                if (data.Value.objective.target.FilterUnlock(unlock))
                {
                    data.Value.researchedUnlocks++;
                }
            }

            foreach (var dynamicEvent in _associatedEvents)
            {
                // Completion is checked on every unlock, matching or not. Every event in
                // _associatedEvents must have an entry, or the indexer throws.
                var data = _reseachData[new DyanmicWorldEventId(dynamicEvent)];
                if (data.researchedUnlocks == data.objective.target.amount)
                {
                    dynamicEvent.SetCompleted();
                }
            }
        }

        public virtual void OnSavegameSerialize()
        {
            // The two lists come from the same unchanged dictionary, so index i of one matches
            // index i of the other.
            _serializedIds = _reseachData.Keys.ToList();
            _serializedData = _reseachData.Values.ToList();
        }

        public virtual void AfterSavegameLoad()
        {
            if (_serializedData != null && _serializedIds != null)
            {
                _reseachData.Clear();
                // With lists of different length, only the pairs up to the shorter length are
                // restored.
                var dataCount = Mathf.Min(_serializedIds.Count, _serializedData.Count);
                for (int pairIdx = 0; pairIdx < dataCount; ++pairIdx)
                {
                    _reseachData.Add(_serializedIds[pairIdx], _serializedData[pairIdx]);
                }
            }
        }

        /// <summary>
        /// researchedUnlocks counts the matching unlocks seen since the event's entry was created.
        /// </summary>
        [SavegameSpecialSerialized]
        public class ResearchData
        {
            [SavegameSerialized] public int researchedUnlocks;

            [SavegameSerialized(isGameDataEntity = true)]
            public ResearchDynamicEventObjective objective;
        }
    }
}

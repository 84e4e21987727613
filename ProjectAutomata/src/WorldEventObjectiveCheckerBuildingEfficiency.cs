/*
 * Tracks building-efficiency objectives. For each registered event it picks one building prefab
 * and keeps a list of the actor's buildings of that prefab that have not yet reached the target
 * efficiency, and the event is completed when a building meeting its target leaves that list
 * empty. InitializeChecker subscribes to the active player's building additions and removals and
 * to the efficiency changes of existing buildings; buildings added later are subscribed as they
 * arrive. Per-event state is keyed by id, and the set of tracked prefabs is recomputed after each
 * registration change so that unrelated efficiency changes return early. For savegames, the
 * dictionary is flattened into two parallel lists and rebuilt from them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveCheckerBuildingEfficiency : WorldEventObjectiveCheckerBase
    {
        
        /// <summary>
        /// Holds the selectedPrefab of every entry and acts as a quick filter for the event
        /// handlers.
        /// </summary>
        private readonly HashSet<Building> _trackedPrefabs = new HashSet<Building>();
        /// <summary>
        /// Keyed by actor, data and region, so events with equal ids share one entry.
        /// </summary>
        private readonly Dictionary<DyanmicWorldEventId, EfficiencyData> _efficiencyData = new Dictionary<DyanmicWorldEventId, EfficiencyData>();

        /// <summary>
        /// Parallel to _serializedData: index i in each list describes the same entry.
        /// </summary>
        [SavegameSerialized] private List<DyanmicWorldEventId> _serializedIds = new List<DyanmicWorldEventId>();
        [SavegameSerialized] private List<EfficiencyData> _serializedData = new List<EfficiencyData>();

        public override System.Type GetSupportedEventObjectiveType()
        {
            return typeof(BuildingEfficiencyDynamicEventObjective);
        }

        public override void InitializeChecker(bool isLoadedFromSavegame)
        {
            // Handlers are added here and never removed by this class, so this is meant to run
            // once per checker.
            Player.activeActor.buildings.onBuildingAdded += BuildingAdded;
            Player.activeActor.buildings.onBuildingRemoved += BuildingRemoved;

            foreach (var building in Player.activeActor.buildings)
            {
                var efficiency = building.GetComponent<BuildingEfficiency>();

                if (efficiency)
                    efficiency.onEfficiencyChanged += OnEfficiencyChanged;
            }
        }

        protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
        {
            _efficiencyData.Remove(new DyanmicWorldEventId(dynamicEvent));
            UpdateTrackedPrefabs();
        }

        protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
        {
            var id = new DyanmicWorldEventId(dynamicEvent);
            // An entry that already exists for the id is kept unchanged, so its prefab choice and
            // progress are not rolled again.
            if (!_efficiencyData.ContainsKey(id))
            {
                var objective = dynamicEvent.GetObjective<BuildingEfficiencyDynamicEventObjective>();

                // Holds the possible prefabs the actor already owns. If there are none, any
                // possible prefab is drawn.
                var ownedPrefabs = new List<Building>(objective.possiblePrefabs);
                foreach (var p in objective.possiblePrefabs)
                {
                    if (!dynamicEvent.actor.buildings.Contains(p))
                        ownedPrefabs.Remove(p);
                }

                var data = new EfficiencyData()
                {
                    selectedPrefab = ownedPrefabs.Count > 0 ? Utils.RandomItem(ownedPrefabs) : Utils.RandomItem(objective.possiblePrefabs),
                    objective = objective
                };

                // Starts with the actor's buildings of the chosen prefab, whatever their current
                // efficiency; a building leaves the list only when an efficiency change meets the
                // target.
                data.remainingBuildings = new List<Building>(dynamicEvent.actor.buildings.Filter(data.selectedPrefab));

                _efficiencyData.Add(id, data);
            }

            UpdateTrackedPrefabs();
        }

        private void OnEfficiencyChanged(BuildingEfficiency efficiency, float oldEfficiency, float newEfficiency)
        {
            // Quick exit for prefabs that no entry has selected.
            if (!_trackedPrefabs.Contains(efficiency.building.prefab))
                return;

            bool completedEventUpdate = false;

            foreach (var data in _efficiencyData)
            {
                if (data.Value.selectedPrefab == efficiency.building.prefab)
                {
                    bool fullfilled = data.Value.objective.TargetFullfilled(efficiency, oldEfficiency);
                    int previousIndex = data.Value.remainingBuildings.IndexOf(efficiency.building);

                    // Meeting the target removes a listed building and flags a possible
                    // completion. Falling short puts back a building that had left the list, so
                    // progress can be lost. Any other combination changes nothing.
                    if (fullfilled && previousIndex >= 0)
                    {
                        completedEventUpdate = true;
                        data.Value.remainingBuildings.RemoveAt(previousIndex);
                    }
                    else if(!fullfilled && previousIndex < 0)
                    {
                        data.Value.remainingBuildings.Add(efficiency.building);
                    }
                }
            }

            if (completedEventUpdate)
            {
                // Completion is checked only after some building left a list, and every registered
                // event whose list is now empty is marked completed.
                foreach (var e in _associatedEvents)
                {
                    if (_efficiencyData[new DyanmicWorldEventId(e)].remainingBuildings.Count == 0)
                        e.SetCompleted();
                }
            }
        }

        public int RemainingBuildingsCount(DynamicWorldEvent dynamicEvent) => _efficiencyData[new DyanmicWorldEventId(dynamicEvent)].remainingBuildings.Count;

        /// <summary>
        /// The ?. guards against a null value stored in the dictionary, not against a missing key,
        /// which throws KeyNotFoundException here just as in RemainingBuildingsCount.
        /// </summary>
        public Building SelectedPrefab(DynamicWorldEvent dynamicEvent) => _efficiencyData[new DyanmicWorldEventId(dynamicEvent)]?.selectedPrefab;

        private void BuildingAdded(Building building)
        {
            if (_trackedPrefabs.Contains(building.prefab))
            {
                foreach (var data in _efficiencyData)
                {
                    // Only the owner's entries for this prefab gain the building, and a new
                    // building counts as not yet meeting the target.
                    if (data.Key.actor == building.buildingOwner && data.Value.selectedPrefab == building.prefab)
                    {
                        data.Value.remainingBuildings.Add(building);
                    }
                }
            }
            // Every new building is subscribed, tracked prefab or not, so events registered later
            // that select its prefab still receive its changes.
            var efficiency = building.GetComponent<BuildingEfficiency>();
            if (efficiency)
                efficiency.onEfficiencyChanged += OnEfficiencyChanged;
        }

        private void BuildingRemoved(Building building)
        {
            if (_trackedPrefabs.Contains(building.prefab))
            {
                foreach (var data in _efficiencyData)
                {
                    if (data.Value.selectedPrefab == building.prefab)
                    {
                        // Removal here does not check ownership; removing a building that is not
                        // in a list does nothing.
                        data.Value.remainingBuildings.Remove(building);
                    }
                }
            }

            var efficiency = building.GetComponent<BuildingEfficiency>();
            if (efficiency)
                efficiency.onEfficiencyChanged -= OnEfficiencyChanged;
        }

        private void UpdateTrackedPrefabs()
        {
            // Rebuilt from scratch. For example, two entries selecting the same prefab give one
            // set item, and removing one of them keeps that prefab tracked.
            _trackedPrefabs.Clear();
            _trackedPrefabs.UnionWith(_efficiencyData.Select(kvp => kvp.Value.selectedPrefab));
        }

        public virtual void OnSavegameSerialize()
        {
            // A Dictionary enumerates Keys and Values in matching order, which keeps index i
            // paired across the two lists.
            _serializedIds = _efficiencyData.Keys.ToList();
            _serializedData = _efficiencyData.Values.ToList();
        }

        public virtual void AfterSavegameLoad()
        {
            // Nothing is replaced unless both lists were loaded.
            if (_serializedData != null && _serializedIds != null)
            {
                _efficiencyData.Clear();
                // Uses the shorter length, so extra items at the end of either list are dropped;
                // for example, 3 ids and 2 data entries restore 2 entries.
                int keyCount = Mathf.Min(_serializedIds.Count, _serializedData.Count);
                for (int i = 0; i < keyCount; i++)
                {
                    _efficiencyData.Add(_serializedIds[i], _serializedData[i]);
                }

            }
        }

        /// <summary>
        /// Per-event state: the chosen prefab, the buildings still below target, and the objective
        /// used to test them.
        /// </summary>
        [SavegameSpecialSerialized]
        public class EfficiencyData
        {
            [SavegameSerialized(isGameDataEntity = true)]
            public Building selectedPrefab;
            [SavegameSerialized]
            public List<Building> remainingBuildings;
            [SavegameSerialized(isGameDataEntity = true)]
            public BuildingEfficiencyDynamicEventObjective objective;
        }
    }
}

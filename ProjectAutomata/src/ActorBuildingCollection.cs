/*
 * Indexes an actor's buildings three ways (a flat list, per prefab and per tag) and keeps lists of
 * their RecipeUser and BuildingPollutionEffect components. Add and Remove update all indexes under
 * one write lock and raise their events only after the lock is released. Add also subscribes to
 * the building's onDemolish, so a demolished building removes itself. Callers use EnterReadLock
 * and ExitReadLock to keep writers out while they read. For savegames, buildings are stored as
 * GUIDs and passed back through Add after loading, which restores the demolish subscriptions and
 * fires onBuildingAdded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameSpecialSerialized]
    public class ActorBuildingCollection : IActorBuildingCollection {
        /// <summary>
        /// Allows many readers or one writer. Add and Remove take the write lock; outside code
        /// takes the read lock through EnterReadLock and ExitReadLock.
        /// </summary>
        private readonly ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

        protected readonly List<Building> _buildings = new List<Building>(); // each building constructed by actor

        private readonly Dictionary<Building, List<Building>> _buildingsByPrefab = new Dictionary<Building, List<Building>>();

        private readonly Dictionary<BuildingTag, List<Building>> _buildingsByTag = new Dictionary<BuildingTag, List<Building>>();

        public List<RecipeUser> recipeUsers { get; } = new List<RecipeUser>();

        public List<BuildingPollutionEffect> affectedByPollution { get; } = new List<BuildingPollutionEffect>();

        /// <summary>
        /// Carries the building into AddForTag and RemoveForTag, because BuildingTag.Visit passes
        /// only the tag. It is set just before the Visit loop, while the write lock is held.
        /// </summary>
        private Building _tempBuilding; // Used by AddForTag and RemoveForTag.

        /// <summary>
        /// These method-group delegates are created once, so subscribing, unsubscribing and calling
        /// Visit allocate nothing new. Using the same instance is also what lets -= in Remove
        /// detach the handler that Add attached.
        /// </summary>
        private readonly Action<Building, IActor, IActor> _onBuildingDemolishedDelegate; // saves a per-frame allocation

        private readonly Action<BuildingTag> _addForTagDelegate;

        private readonly Action<BuildingTag> _removeForTagDelegate;

        public ActorBuildingCollection() {
            _onBuildingDemolishedDelegate = OnBuildingDemolished;
            _addForTagDelegate = AddForTag;
            _removeForTagDelegate = RemoveForTag;
        }

        /// <summary>
        /// Read without taking the lock.
        /// </summary>
        public int count => _buildings.Count;

        public void EnterReadLock() {
            _readWriteLock.EnterReadLock();
        }

        public void ExitReadLock() {
            _readWriteLock.ExitReadLock();
        }

        [SavegameSerialized]
        protected List<Guid> _savegameBuildings;

        public event Action<Building> onBuildingAdded;

        public event Action<Building> onBuildingRemoved;

        public virtual void Add(Building building) {
            // A null building throws here, whereas Remove only logs it.
            if (building == null) {
                throw new ArgumentNullException(nameof(building));
            }

            _readWriteLock.EnterWriteLock();
            try {
                SynchronizedAdd(building);
            } finally {
                _readWriteLock.ExitWriteLock();
            }

            // The event is raised after the write lock is released, so a handler that calls
            // EnterReadLock is no longer inside the write lock.
            onBuildingAdded?.Invoke(building);

            building.onDemolish += _onBuildingDemolishedDelegate;
        }

        /// <summary>
        /// Performs the actual add operation. 
        /// Should be called in between _readWriteLock.EnterWriteLock() and _readWriteLock.ExitWriteLock().
        /// </summary>
        private void SynchronizedAdd(Building building) {
            _buildings.Add(building);
            GetCollectionForPrefab(building.prefab).Add(building);
            _tempBuilding = building;
            foreach (BuildingTag tag in building.tags) {
                tag.Visit(_addForTagDelegate);
            }
            // Also records the building's RecipeUser and pollution-effect components when it has
            // them.
            AddBuildingComponents(building);
        }

        private void OnBuildingDemolished(Building building, IActor demolisher, IActor owner) {
            // Handler for onDemolish. The demolisher and owner are ignored, and the building is
            // simply removed.
            Remove(building);
        }

        public virtual void Remove(Building building) {
            if (building == null) {
                Debug.LogError($"Attempted to remove null building!");
                return;
            }

            _readWriteLock.EnterWriteLock();
            try {
                // An unknown building (never added or already removed) returns early. The finally
                // block still releases the lock, but no event fires and nothing is unsubscribed.
                if (!SynchronizedRemove(building)) return;
            } finally {
                _readWriteLock.ExitWriteLock();
            }

            onBuildingRemoved?.Invoke(building);
            building.onDemolish -= _onBuildingDemolishedDelegate;
        }

        /// <summary>
        /// Performs the actual remove operation. 
        /// Should be called in between _readWriteLock.EnterWriteLock() and _readWriteLock.ExitWriteLock().
        ///
        /// Returns false if building does not exist.
        /// </summary>
        private bool SynchronizedRemove(Building building) {
            // The flat list is checked first; when the building is not in it, the prefab, tag and
            // component indexes are left untouched.
            if (!_buildings.Remove(building)) {
                return false;
            }

            GetCollectionForPrefab(building.prefab).Remove(building);
            _tempBuilding = building;
            foreach (BuildingTag tag in building.tags) {
                tag.Visit(_removeForTagDelegate);
            }
            RemoveBuildingComponents(building);
            return true;
        }

        public virtual List<Building> Filter(Building prefab) {
            // Uses Unity's bool conversion, so a destroyed prefab is rejected the same way as
            // null.
            if (!prefab) {
                throw new ArgumentNullException("prefab");
            }
            return GetCollectionForPrefab(prefab);
        }

        public virtual List<Building> Filter(BuildingTag tag) {
            if (!tag) {
                throw new ArgumentNullException("tag");
            }
            return GetCollectionForTag(tag);
        }

        public virtual int Count(Building prefab) {
            if (!prefab) {
                throw new ArgumentNullException("prefab");
            }
            return GetCollectionForPrefab(prefab).Count;
        }

        public virtual int Count(BuildingTag tag) {
            if (!tag) {
                throw new ArgumentNullException("tag");
            }
            return GetCollectionForTag(tag).Count;
        }

        /// <summary>
        /// True when any building of the prefab exists and, if a zone is given, at least one of
        /// them lies inside it. Example: two buildings outside the zone give false, while the same
        /// call without a zone gives true. A null prefab throws from Filter.
        /// </summary>
        public bool Contains(Building prefab, RegionZone zone = null) {
            List<Building> buildings = Filter(prefab);
            if (buildings.Count > 0) {
                if (zone == null) return true;
                foreach (Building building in buildings) {
                    if (zone.Contains(building)) {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<Building>.Enumerator GetEnumerator() {
            // Returning the struct enumerator lets foreach over this type run without allocating.
            // Iteration takes no lock of its own, and List's enumerator throws if the list changes
            // during iteration.
            return _buildings.GetEnumerator();
        }

        private void AddForTag(BuildingTag tag) {
            GetCollectionForTag(tag).Add(_tempBuilding);
        }

        private void RemoveForTag(BuildingTag tag) {
            GetCollectionForTag(tag).Remove(_tempBuilding);
        }

        private List<Building> GetCollectionForPrefab(Building prefab) {
            return _buildingsByPrefab.GetSafe(prefab);
        }

        private List<Building> GetCollectionForTag(BuildingTag tag) {
            return _buildingsByTag.GetSafe(tag);
        }

        protected virtual void AddBuildingComponents(Building building) {
            UpdateBuildingComponents(building, recipeUsers);
            UpdateBuildingComponents(building, affectedByPollution);
        }

        protected virtual void RemoveBuildingComponents(Building building) {
            UpdateBuildingComponents(building, recipeUsers, isRemoving: true);
            UpdateBuildingComponents(building, affectedByPollution, isRemoving: true);
        }

        /// <summary>
        /// Adds the component to the list, or removes it when isRemoving is set. Buildings that
        /// have no T component are skipped.
        /// </summary>
        protected virtual void UpdateBuildingComponents<T>(Building building, ICollection<T> collection, bool isRemoving = false) where T : MonoBehaviour {
            T behavior = building.GetComponent<T>();
            // Unity's overloaded equality is used deliberately: it also treats a missing
            // component placeholder as null.
            if (behavior == null) {
                return;
            }

            if (isRemoving) {
                collection.Remove(behavior);
            } else {
                collection.Add(behavior);
            }
        }

        public virtual void InitializeAfterSavegameLoad() {
            // Each GUID is resolved on its own: ids that map to no Building are skipped, and an
            // exception for one entry is logged without stopping the rest.
            foreach (Guid guid in _savegameBuildings) {
                try {
                    if (GuidMapper.instance.TryGetObjectByGUID(guid, out Building building)) {
                        Add(building);
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            _savegameBuildings = null;
        }

        System.Collections.Generic.IEnumerator<Building> System.Collections.Generic.IEnumerable<Building>.GetEnumerator() {
            return _buildings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public virtual void OnSavegameSerialize() {
            // GUIDs are written in the order of the flat list, which is the order in which
            // buildings are added back on load.
            _savegameBuildings = new List<Guid>(_buildings.Count);
            foreach (Building building in _buildings) {
                Guid guid = GuidMapper.instance.GetGUIDForObject(building);
                _savegameBuildings.Add(guid);
            }
        }
    }
}

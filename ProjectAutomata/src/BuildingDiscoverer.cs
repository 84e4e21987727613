/*
 * Links this building to the discoverable components of nearby buildings that it can connect to.
 * The area of effect is a set of tile indices around the building. Its radius is baseRadius plus
 * an optional unlockable modifier value, rounded up. FullScan recomputes the radius and tile set,
 * registers the buildings standing on those tiles, then drops known buildings now out of range.
 * BuildingManager registration and destruction events add or remove single buildings between
 * scans. Each discoverable is accepted only when it allows the owner and the two connection
 * managers have a matching connection, and every registration or removal is announced through
 * events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class BuildingDiscoverer : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener,
        IAreaOfEffectProvider {
        /// <summary>
        /// Radius in tiles before any modifier; FormerlySerializedAs lets data saved under the old
        /// aoeRadius name still load here.
        /// </summary>
        [FormerlySerializedAs("aoeRadius")] public float baseRadius;

        private List<IDiscoverable> _discoverables;

        private HashSet<int> _aoeTiles;

        /// <summary>
        /// Kept in step with _knownBuildingsLookup: the list is iterated by FullScan, while the
        /// lookup of instance IDs rejects duplicate registrations cheaply.
        /// </summary>
        private List<Building> _knownBuildings = new List<Building>();

        private HashSet<int> _knownBuildingsLookup;

        private LazyComponentRef<BuildingAoEModifier> _aoeModifier;

        /// <summary>
        /// Rounded radius written only by UpdateAoECache; aoeRadius returns this cached value, so
        /// modifier changes take effect only after the next FullScan.
        /// </summary>
        private int aoeRadiusCached;
        public float aoeRadius => this.aoeRadiusCached;

        /// <summary>
        /// Wraps the live list in a new read-only view on each access, so callers see later changes
        /// but cannot add or remove entries.
        /// </summary>
        public ReadOnlyList<IDiscoverable> discoverables => new ReadOnlyList<IDiscoverable>(this._discoverables);

        private BuildingAoEModifier aoeModifier => this._aoeModifier.Get(this);

        public event Action discoverablesUpdated;

        public event Action<BuildingDiscoverer, IDiscoverable> discoverableRegistered;

        public event Action<BuildingDiscoverer, IDiscoverable> discoverableUnregistered;

        /// <summary>
        /// Adds the modifier's value at the given index to baseRadius and rounds up; e.g.
        /// baseRadius 2.5 with modifier value 1 gives CeilToInt(3.5) = 4, and without a modifier
        /// component it gives 3.
        /// </summary>
        public int GetAoERadius(int modifierIndex) {
            var aoeModifierUnlockedValue = this.aoeModifier ? this.aoeModifier.modifierValues[modifierIndex] : 0;
            return Mathf.CeilToInt(this.baseRadius + aoeModifierUnlockedValue);
        }

        /// <summary>
        /// Returns a radius rather than a modifier: baseRadius rounded up when there is no modifier
        /// component, otherwise the radius for the modifier's current index.
        /// </summary>
        public int GetAoEModifier() {
            if (!this.aoeModifier) return Mathf.CeilToInt(this.baseRadius);
            return this.GetAoERadius(this.aoeModifier.modifierValueIndex);
        }

        private void OnBuildingRegistered(Building building) {
            var buildingTile = Tile.GetIndex(building.transform.position);
            // _aoeTiles stays empty until the first FullScan, so buildings registered before then
            // are never picked up here.
            if (!this.IsWithinRange(buildingTile)) return;
            this.RegisterDiscoverables(building);
        }

        private void OnBuildingDestroyed(Building building) => this.UnregisterDiscoverables(building);

        /// <summary>
        /// Unregistering first removes the building's ID from the lookup, so the following register
        /// is not rejected as a duplicate; no range check is applied on this path.
        /// </summary>
        public void UpdateDiscoverables(Building building) {
            this.UnregisterDiscoverables(building);
            this.RegisterDiscoverables(building);
        }

        public bool RegisterDiscoverables(Building building) {
            // HashSet.Add returns false for an ID already present, so a building is processed once
            // and the caller gets false.
            if (!this._knownBuildingsLookup.Add(building.GetInstanceID())) return false;
            this._knownBuildings.Add(building);
            // A pooled list avoids allocating on every call; it must be returned after the loop.
            var list = ListPool<IDiscoverable>.Get();
            building.GetComponents<IDiscoverable>(list);
            // The building counts as known even if some or all of its components are rejected by
            // RegisterDiscoverable.
            foreach (var discoverable in list) this.RegisterDiscoverable(building, discoverable);

            ListPool<IDiscoverable>.Return(list);
            return true;
        }

        public void UnregisterDiscoverables(Building building) {
            // An unknown building is a no-op, so destroy events for buildings never seen are
            // harmless.
            if (!this._knownBuildingsLookup.Remove(building.GetInstanceID())) return;

            this._knownBuildings.Remove(building);
            var list = ListPool<IDiscoverable>.Get();
            building.GetComponents<IDiscoverable>(list);
            foreach (var discoverable in list) this.UnregisterDiscoverable(discoverable);

            ListPool<IDiscoverable>.Return(list);
        }

        /// <summary>
        /// Order matters: UpdateAoeTiles reads aoeRadius, so the cache is refreshed first, and both
        /// the tile scan and the range check below need the new tile set.
        /// </summary>
        private void FullScan() {
            this.UpdateAoECache();
            this.UpdateAoeTiles();
            foreach (var tile in this._aoeTiles) this.TileScan(tile);

            // Walks backwards because UnregisterDiscoverables removes entries from _knownBuildings
            // during the loop.
            for (var i = this._knownBuildings.Count - 1; i >= 0; --i) {
                var building = this._knownBuildings[i];
                var tile = Tile.GetIndex(building.transform.position);
                if (!this.IsWithinRange(tile)) this.UnregisterDiscoverables(building);
            }
        }

        private void UpdateAoeTiles() {
            // Cleared before refilling so tiles from an earlier, larger radius do not linger.
            this._aoeTiles.Clear();
            foreach (var value in Utils.GetIndicesForAoE(Tile.GetIndex(this.transform.position), this.aoeRadius))
                this._aoeTiles.Add(value);
        }

        private void TileScan(int tile) {
            var building = BuildingManager.instance.GetBuilding(tile);
            // Skips empty tiles and this discoverer's own building; a building met on several
            // tiles is filtered later by the instance-ID lookup.
            if (building && building != this.building) {
                var buildingTile = Tile.GetIndex(building.transform.position);
                // The test uses the building's position tile, not the scanned tile, so a building
                // whose position lies outside the area is not registered even if one of its tiles
                // is inside.
                if (this.IsWithinRange(buildingTile)) this.RegisterDiscoverables(building);
            }
        }

        private void RegisterDiscoverable(Building discoveredBuilding, IDiscoverable discoverable) {
            // Buildings without a connection manager cannot be linked, so their discoverables are
            // ignored.
            if (!discoveredBuilding.connectionManager) return;

            var actor = this.building.GetOwner();
            // Acceptance depends on this building's current owner, which is why an owner change
            // triggers a full rescan.
            if (!discoverable.CanBeDiscovered(actor)) return;

            Connection discovererConnection;
            Connection discoverableConnection;
            // Requires a matching connection pair between the two buildings; the matched
            // connections themselves are not used afterwards.
            if (!Utils.FindConnectionMatches(this.building.connectionManager, discoveredBuilding.connectionManager,
                    out discovererConnection, out discoverableConnection)) return;

            // Recorded before notifying the discoverable and listeners, so handlers already see it
            // in discoverables.
            this._discoverables.Add(discoverable);
            discoverable.RegisterDiscoverer(this);
            this.discoverableRegistered?.Invoke(this, discoverable);
        }

        private void UnregisterDiscoverable(IDiscoverable discoverable) {
            // Remove returns false for anything never registered, so no callbacks fire for it.
            if (!this._discoverables.Remove(discoverable)) return;
            discoverable.UnregisterDiscoverer(this);
            this.discoverableUnregistered?.Invoke(this, discoverable);
        }

        public bool IsWithinRange(int tile) => this._aoeTiles.Contains(tile);

        /// <summary>
        /// Adapter that ignores the modifier and value and runs the full rescan.
        /// </summary>
        private void OnAoEModifierChangedCallback(UnlockableModifier modifier, float value) => this.OnAoEModifierChanged();

        private void OnAoEModifierChanged() {
            this.FullScan();
            this.discoverablesUpdated?.Invoke();
        }

        public void UpdateAoECache() {
            this.aoeRadiusCached = this.GetAoEModifier();
        }

        #region Lifecycle

        /// <summary>
        /// Collections are created before the subscriptions below, so handlers firing afterwards
        /// never meet null collections.
        /// </summary>
        private void Awake() {
            this._discoverables = new List<IDiscoverable>();
            this._aoeTiles = new HashSet<int>();
            this._knownBuildingsLookup = new HashSet<int>();
            this.building.onDemolish += this.OnDemolish;
            this.building.onOwnerChanged += this.OnOwnerChanged;
            BuildingManager.instance.OnBuildingRegistered += this.OnBuildingRegistered;
            BuildingManager.instance.OnBuildingDestroyed += this.OnBuildingDestroyed;
            if (this.aoeModifier) this.aoeModifier.valueChanged += this.OnAoEModifierChangedCallback;
        }

        private void OnDestroy() {
            if (this.aoeModifier) this.aoeModifier.valueChanged -= this.OnAoEModifierChangedCallback;
            
            // The manager may already be gone during teardown, hence the null check before
            // unsubscribing.
            if(BuildingManager.instance != null) {
                BuildingManager.instance.OnBuildingDestroyed -= this.OnBuildingDestroyed;
                BuildingManager.instance.OnBuildingRegistered -= this.OnBuildingRegistered;
            }

            this.building.onOwnerChanged -= this.OnOwnerChanged;
            this.building.onDemolish -= this.OnDemolish;
        }

        private void OnDemolish(Building building, IActor demolisher, IActor owner) {
            // Backwards because UnregisterDiscoverable removes from _discoverables; the
            // known-building collections are left as they are.
            for (var i = this._discoverables.Count - 1; i >= 0; --i) this.UnregisterDiscoverable(this._discoverables[i]);
        }

        private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner) {
            this.FullScan();
            this.discoverablesUpdated?.Invoke();
        }

        public void OnBuilt(Building building) {
            this.FullScan();
            this.discoverablesUpdated?.Invoke();
        }

        /// <summary>
        /// Scans without raising discoverablesUpdated, unlike the built and owner-changed paths.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame) => this.FullScan();

        #endregion

        #region IAreaOfEffectProvider

        /// <summary>
        /// Fixed priority of 1000, and the provider reports itself as always enabled.
        /// </summary>
        public int aoePriority => 1000;

        public bool isEnabled => true;

        #endregion
    }
}

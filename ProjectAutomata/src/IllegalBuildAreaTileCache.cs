/*
 * Keeps a count for each tile of how many active-player buildings have a margin of
 * distanceFromPlayerBuildings tiles that covers it. A tile with any count is reported as not
 * buildable. Initialize registers the buildings that already exist and then subscribes to new
 * registrations. Each added building is subscribed to its own onDemolish event, whose handler
 * takes back exactly the tiles that building added. Reads and writes of _count happen under _lock,
 * while _affected is changed without the lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectAutomata
{
    public class IllegalBuildAreaTileCache
    {
        /// <summary>
        /// For each building, the tile indices its margin rectangle added to _count, so that
        /// removing the building takes back the same tiles. Each list comes from ListPool and is
        /// returned when the building is removed.
        /// </summary>
        private readonly Dictionary<Building, List<int>> _affected = new Dictionary<Building, List<int>>();
        
        /// <summary>
        /// Number of covering buildings for each tile. A key exists only while its count is at
        /// least one, so a missing key means the tile is free.
        /// </summary>
        private readonly Dictionary<int, int> _count = new Dictionary<int, int>();
        /// <summary>
        /// One delegate instance, created once, is used for every += and -= on onDemolish, so no
        /// new delegate is allocated for each building.
        /// </summary>
        private readonly Action<Building, IActor, IActor> _onBuildingRemovedDelegate;
        private readonly object _lock = new object();

        public IllegalBuildAreaTileCache(int distanceFromPlayerBuildings)
        {
            this.distanceFromPlayerBuildings = distanceFromPlayerBuildings;
            _onBuildingRemovedDelegate = OnBuildingRemoved;
        }

        public int distanceFromPlayerBuildings { get; }

        /// <summary>
        /// Buildings that already exist are added before the event is hooked up, so later buildings
        /// arrive through OnBuildingRegistered. If a building arrives both ways, the duplicate
        /// check in OnBuildingAdded skips it with a warning.
        /// </summary>
        public void Initialize()
        {
            foreach (var building in BuildingManager.instance.buildingsList)
            {
                OnBuildingAdded(building);
            }

            BuildingManager.instance.OnBuildingRegistered += OnBuildingAdded;
        }

        /// <summary>
        /// Returns true only when no margin of an active-player building covers the tile.
        /// </summary>
        public bool CanBuiltAt(int tile)
        {
            lock (_lock)
            {
                return !_count.ContainsKey(tile);
            }
        }

        public void OnBuildingAdded(Building building)
        {
            if (building.GetOwner() != Player.activeActor)
                return;

            if (_affected.ContainsKey(building))
            {
                Debug.LogWarning($"OnBuildingAdded invoked more than once for building {building.prefab.buildingName}.");
                return;
            }

            // Finds the bounding box of the building's tiles, then widens it by the margin and
            // clamps it to the world. Example: tiles x 10..12 and y 5..6 with a margin of 3 give x
            // 7..15 and y 2..9, which is 9×8 = 72 tiles.
            var affectedTiles = ListPool<int>.Get();
            building.topology.GetAffectedTiles(affectedTiles);
            int x0 = int.MaxValue;
            int x1 = int.MinValue;
            int y0 = int.MaxValue;
            int y1 = int.MinValue;
            foreach (var tile in affectedTiles)
            {
                Tile.GetCoordinates(tile, out int x, out int y);
                x0 = Mathf.Min(x0, x);
                x1 = Mathf.Max(x1, x);
                y0 = Mathf.Min(y0, y);
                y1 = Mathf.Max(y1, y);
            }

            x0 = Mathf.Max(x0 - distanceFromPlayerBuildings, 0);
            x1 = Mathf.Min(x1 + distanceFromPlayerBuildings, World.Size - 1);
            y0 = Mathf.Max(y0 - distanceFromPlayerBuildings, 0);
            y1 = Mathf.Min(y1 + distanceFromPlayerBuildings, World.Size - 1);
            
            // The pooled list is reused to hold the widened rectangle, and that list is what gets
            // stored in _affected.
            affectedTiles.Clear();
            lock (_lock)
            {
                for (int x = x0; x <= x1; x++)
                {
                    for (int y = y0; y <= y1; y++)
                    {
                        int id = Tile.GetIndex(x, y);
                        affectedTiles.Add(id);
                        
                        if (!_count.TryGetValue(id, out int count))
                            count = 0;
                        
                        _count[id] = count + 1;
                    }
                }
            }

            _affected[building] = affectedTiles;
            building.onDemolish += _onBuildingRemovedDelegate;
        }

        public void OnBuildingRemoved(Building building, IActor actor, IActor owner)
        {
            // Unsubscribes before the actor check, so a demolition by any actor detaches the
            // handler. Only a building owned by the active player has a zone to release.
            building.onDemolish -= _onBuildingRemovedDelegate;
            
            if (owner != Player.activeActor)
                return;

            // A building that was never added, such as one added before the cache existed, only
            // logs a warning.
            if (!_affected.TryGetValue(building, out var affectedTiles))
            {
                Debug.LogWarning($"OnBuildingRemoved invoked for unknown building {building.buildingName}.");
                return;
            }

            lock (_lock)
            {
                foreach (var tile in affectedTiles)
                {
                    // Takes one from the count. At zero the key is removed, so CanBuiltAt reports
                    // the tile as buildable again.
                    int count = _count[tile] -= 1;
                    if (count == 0)
                        _count.Remove(tile);
                }
            }

            _affected.Remove(building);
            
            // The list goes back to the pool only after it has been taken out of _affected, so no
            // stale reference to it is left.
            ListPool<int>.Return(affectedTiles);
        }
    }
}

/*
 * Tracks every registered building and the map tiles each one occupies, so other systems can ask
 * whether a tile holds a building and which one. Register and DeRegister keep four records in
 * step: the buildings list, the tile-to-building dictionary, a one-bit-per-tile map read by
 * HasBuilding, and the Building flag in the world's block data. Each claimed or released tile also
 * raises OnCreateOrDestroyBuildingOnTile. Register keeps a per-owner, per-prefab counter around
 * name generation. The manager answers demolish queries as a provider and runs each building's
 * update once per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Axis-aligned rectangle of tile coordinates with inclusive bounds on both ends;
    /// BuildingTopology.GetExtents fills it from a placed building's tiles.
    /// </summary>
    public struct BuildingExtents
    {
        public int minX;
        public int maxX;
        public int minY;
        public int maxY;

        /// <summary>
        /// Inclusive bounds add one: minX 2 and maxX 4 cover tiles 2, 3 and 4, so width is 3.
        /// </summary>
        public int width => maxX - minX + 1;
        public int height => maxY - minY + 1;

        public BuildingExtents(int minX, int maxX, int minY, int maxY)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
        }

        /// <summary>
        /// Grows every side by amount, so width and height each rise by 2 * amount: Extrude(1) on x
        /// 2..4 gives 1..5. A negative amount shrinks it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Extrude(int amount)
        {
            this.minX -= amount;
            this.maxX += amount;
            this.minY -= amount;
            this.maxY += amount;
        }

        /// <summary>
        /// Both bounds count as inside, as in the other containment checks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool ContainsHorizontal(int x)
        {
            return x >= this.minX && x <= this.maxX;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool ContainsVertical(int y)
        {
            return y >= this.minY && y <= this.maxY;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool Contains(int x, int y)
        {
            return ContainsHorizontal(x) && ContainsVertical(y);
        }
    }

    [SavegameManagerObject]
    public class BuildingManager : ManagerBehaviour<BuildingManager>, IDemolishableProvider
    {
        /// <summary>
        /// Owner, then building prefab, then the counter updated in Register; an owner appears only
        /// after its first counted building.
        /// </summary>
        private Dictionary<IActor, Dictionary<Building, int>> buildingCounters;
        /// <summary>
        /// Tile index to the building that claimed it; a tile keeps its first claimant when a later
        /// building overlaps.
        /// </summary>
        private Dictionary<int, Building> tileBuildingsMapping;
        [SavegameEntityList]
        protected List<Building> buildings;
        /// <summary>
        /// One bit per tile; bit 0 is set while a building occupies the tile and is what
        /// HasBuilding reads.
        /// </summary>
        private NBitDataMap blockMap;

        /// <summary>
        /// Raised with the tile index each time a tile is claimed in Register or released in
        /// DeRegister.
        /// </summary>
        public System.Action<int> OnCreateOrDestroyBuildingOnTile;
        public System.Action<Building> OnBuildingRegistered;
        public System.Action<Building> OnBuildingDestroyed;

        private readonly List<IBuildingValidator> buildingValidators = new List<IBuildingValidator>();

        public List<Building> buildingsList => buildings;

        /// <summary>
        /// Creates the collections before registering as a demolish provider, so
        /// DemolishManager.instance must already exist when this Awake runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            buildings = new List<Building>();
            blockMap = new NBitDataMap(1);
            tileBuildingsMapping = new Dictionary<int, Building>();
            buildingCounters = new Dictionary<IActor, Dictionary<Building, int>>();

            DemolishManager.instance.RegisterProvider(this);
        }

        public void Register(Building building)
        {
            // A null building throws NullReferenceException; a duplicate throws ArgumentException
            // before any state changes.
            ValidateBuilding(building);

            if (buildings.Contains(building))
            {
                throw new System.ArgumentException("This building is already registered!");
            }

            buildings.Add(building);

            // Listeners run after the building is in the list but before its tiles are claimed, so
            // HasBuilding and GetBuilding do not yet report it.
            if (OnBuildingRegistered != null)
            {
                OnBuildingRegistered(building);
            }

            // Harvester is matched by exact type, so subclasses of Harvester are still counted;
            // unowned buildings skip counting.
            if (building.buildingOwner != null && building.GetType() != typeof(Harvester))
            {
                int count = -1;

                Dictionary<Building, int> counts;
                if (!this.buildingCounters.TryGetValue(building.buildingOwner, out counts))
                {
                    counts = new Dictionary<Building, int>();
                    this.buildingCounters.Add(building.buildingOwner, counts);
                }

                // A prefab seen for the first time starts at 1; the increment is written only
                // after the name generator has been initialised.
                if (!counts.TryGetValue(building.prefab, out count))
                {
                    counts.Add(building.prefab, 1);
                    count = 1;
                }

                var nameGenerator = building.GetComponent<BuildingNameGenerator>();
                if (nameGenerator)
                {
                    nameGenerator.Initialize();
                }

                counts[building.prefab] = count + 1;
            }

            // Buildings without a topology are listed and counted but claim no tiles.
            if (building.topology)
            {
                var tiles = ListPool<int>.Get();
                building.topology.GetAffectedTiles(tiles);

                foreach (int tileIndex in tiles)
                {
                    // An overlap is logged and skipped: the earlier building keeps the tile and
                    // this one stays registered without it.
                    if (tileBuildingsMapping.ContainsKey(tileIndex))
                    {
                        Int2 coordinates = Tile.GetCoordinates(tileIndex);

                        Debug.LogError("Index is already taken. Trying to place: "
                            + building.buildingName + " at " + coordinates + " - But " + tileBuildingsMapping[tileIndex].buildingName + " was there.");
                        continue;
                    }

                    // Each claimed tile is written to the dictionary, the bit map and the world
                    // block flags, with the tile event raised between them.
                    tileBuildingsMapping.Add(tileIndex, building);
                    blockMap.Set(tileIndex, 0, true);

                    if (OnCreateOrDestroyBuildingOnTile != null)
                    {
                        OnCreateOrDestroyBuildingOnTile(tileIndex);
                    }

                    World.Block.blocked[tileIndex] |= BlockReason.Building;
                }

                // The pooled list goes back once iteration ends and must not be used after this.
                ListPool<int>.Return(tiles);
            }
        }

        /// <summary>
        /// Reverses Register. With throwExceptionIfNotExisting false an unknown building is
        /// ignored, but a null building still throws.
        /// </summary>
        public void DeRegister(Building building, bool throwExceptionIfNotExisting = true)
        {
            ValidateBuilding(building);

            if (!buildings.Contains(building))
            {
                if (throwExceptionIfNotExisting)
                {
                    throw new System.ArgumentException("This building is not registered!");
                }

                return;
            }

            buildings.Remove(building);

            // Listeners see the building already gone from the list while its tiles are still
            // occupied.
            if (OnBuildingDestroyed != null)
            {
                OnBuildingDestroyed(building);
            }

            // Tiles are recomputed from the topology's current tile and rotation, so they match
            // those claimed in Register only if the building has not moved or turned since; no
            // topology means no tiles.
            var tiles = ListPool<int>.Get();
            building?.topology?.GetAffectedTiles(tiles);

            foreach (int tileIndex in tiles)
            {
                tileBuildingsMapping.Remove(tileIndex);
                blockMap.Set(tileIndex, 0, false);

                if (OnCreateOrDestroyBuildingOnTile != null)
                {
                    OnCreateOrDestroyBuildingOnTile(tileIndex);
                }

                // When no World instance exists, the block flag is left alone.
                if (World.instance)
                {
                    World.instance.block.blocked[tileIndex] &= ~BlockReason.Building;
                }
            }

            ListPool<int>.Return(tiles);
        }

        private void ValidateBuilding(Building building)
        {
            if (building == null)
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Reads the bit map, not the dictionary; both are set and cleared together in Register and
        /// DeRegister.
        /// </summary>
        public bool HasBuilding(int tileIndex)
        {
            return this.blockMap.Get(tileIndex, 0);
        }

        /// <summary>
        /// Returns null for an empty tile; TryGetBuilding does the same lookup with a flag.
        /// </summary>
        public Building GetBuilding(int tileIndex)
        {
            Building building;

            if (!tileBuildingsMapping.TryGetValue(tileIndex, out building))
                return null;

            return building;
        }

        public bool TryGetBuilding(int tileIndex, out Building building)
        {
            return tileBuildingsMapping.TryGetValue(tileIndex, out building);
        }

        /// <summary>
        /// Only the tile dictionary is cleared here; each building's object is handed to
        /// Utils.Destroy.
        /// </summary>
        public void DestroyAllBuildings()
        {
            this.tileBuildingsMapping.Clear();

            foreach (var building in this.buildings)
            {
                Utils.Destroy(building.gameObject);
            }
        }

        public bool CanBuild(int x, int y)
        {
            return CanBuild(Tile.GetIndex(x, y));
        }

        /// <summary>
        /// False for an invalid index, a tile blocked with CantBuild, or water.
        /// </summary>
        public bool CanBuild(int index)
        {
            if (!Tile.IsValid(index) || World.Block.IsBlocked(index, BlockReason.CantBuild) || World.Water.IsWater(index))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every registered validator must accept the building; with none registered the result is
        /// true.
        /// </summary>
        public bool CanBuild(Building building)
        {
            return this.buildingValidators.TrueForAll(v => v.CanBuild(building));
        }

        /// <summary>
        /// Checks run in order: a building must stand on the tile, its owner must allow the actor
        /// to demolish it, it must not already be in lookup, and any IBuildModeInfo must allow
        /// demolition. The building is added first, then the building of each of its modules, all
        /// through AddWithLookup with the same lookup.
        /// </summary>
        public void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables, HashSet<IDemolishable> lookup = null)
        {
            var building = GetBuilding(tile);
            if (!building)
                return;

            if (!building.GetOwner().CanDemolishBuilding(actor, building))
                return;

            if (lookup != null && lookup.Contains(building))
                return;

            var buildModeInfo = building.GetComponent<IBuildModeInfo>();
            if (buildModeInfo != null && !buildModeInfo.CanBeDemolished())
                return;

            var moduleOwner = building.GetComponent<ModuleOwner>();
            demolishables.AddWithLookup(building, lookup);

            if (moduleOwner != null)
            {
                foreach (var module in moduleOwner.modules)
                {
                    demolishables.AddWithLookup(module.building, lookup);
                }
            }
        }

        /// <summary>
        /// Validators stay for the manager's lifetime; adding the same one twice makes it run
        /// twice.
        /// </summary>
        public void RegisterValidator(IBuildingValidator validator)
        {
            buildingValidators.Add(validator);
        }

        public bool IsRegistered(Building building)
        {
            return buildings.Contains(building);
        }

        /// <summary>
        /// Runs UpdateBuilding on every registered building each frame after Update. Registering or
        /// deregistering from inside UpdateBuilding changes the list mid-loop, which makes List's
        /// enumerator throw.
        /// </summary>
        private void LateUpdate()
        {
            foreach (var building in buildings)
            {
                building.UpdateBuilding();
            }
        }
    }
}

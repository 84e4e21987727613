/*
 * Places resource sites in every region during world generation and records each region's
 * settlement type on the blackboard. Execute first tries a predefined path: when the blackboard
 * holds a per-tile resource array, the resources found on a region's tiles pick its settlement
 * type and are spawned with only build checks. If that array is absent or nothing gets placed,
 * every region gets a configured region type, by coverage quota or at random, and its resources
 * spawn with build, center-distance and ruin-distance checks. Both paths gather land and water
 * candidate tiles in parallel, then hand them to one shared ResourceSpawner.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata {
    
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Resources")]
    public class ResourcesWGOperation : WGOperation {
        
		/// <summary>
		/// A settlement kind for the normal path. minCoverage is the fraction of regions that get
		/// this type before random picks begin. Each resource may appear only once in resources,
		/// because the list becomes a dictionary keyed by resource and ToDictionary throws on a
		/// duplicate key.
		/// </summary>
		[System.Serializable]
        public class RegionType {
            
            [GameDataObjectProperty]
            public SettlementType settlementType;
            
            [Range(0, 1)]
            public float minCoverage;
            public List<ResourceSpawnInfo> resources;
        }
        
        /// <summary>
        /// Used by the predefined path. A region takes the first entry, in list order, whose
        /// resources include one found on its tiles, and the last entry otherwise.
        /// </summary>
        [System.Serializable]
        public class RegionTypeThreshold {
            
            [GameDataObjectProperty]
            public SettlementType settlementType;
            
            [GameDataObjectProperty]
            public List<ResourceNode> resources;
        }
        
        /// <summary>
        /// chance is the probability of rolling a scaled random amount. Otherwise minAmount sites
        /// are attempted, so a minAmount of 0 can leave the resource out of that region.
        /// </summary>
        [System.Serializable]
        public class ResourceSpawnInfo {
            
            [GameDataObjectProperty]
            public ResourceNode resource;
            
            [Range(0, 1)]
            public float chance;
            public int minAmount;
        }
        
        /// <summary>
        /// The predefined path checks only Block, and the normal path checks All, which is Block |
        /// Distance.
        /// </summary>
        [System.Flags]
        private enum ValidationType {
            Block = 1,
            Distance = 2,
            All = 3
        }

        /// <summary>
        /// Blackboard key under which Execute stores the region-to-settlement-type dictionary.
        /// </summary>
        public const string SETTLEMENT_TYPE_MAP_BLACKBOARD_ID = "SETTLEMENT_TYPE_MAP_BLACKBOARD_ID";

		/// <summary>
		/// amountIndex picks the single entry that scales every rolled amount, so it must be a
		/// valid index into this list.
		/// </summary>
		public List<float> amountMap;
        
        public int amountIndex = 2;
        public List<RegionType> regionTypes;
        public List<RegionTypeThreshold> regionTypeThresholds; 
        /// <summary>
        /// Indexed by the game's resource difficulty index. Each range gives the unscaled minimum
        /// and maximum amount per resource.
        /// </summary>
        public List<RangedInt> resourceFrequency;
        public int minDistanceToRegionCenter = 30;
        public int minWaterDepth = 3;
        /// <summary>
        /// Half-width in tiles of the square of candidates removed around each placed water site.
        /// </summary>
        public int minDistanceBetweenWaterResources = 50;
        public int panic = 1000;
        
        /// <summary>
        /// Ruin center tiles, read from the blackboard at each Execute. TooCloseToRuins treats null
        /// as no ruins.
        /// </summary>
        private List<int> _ruinCenters;
        public int minDistanceToRuins = 30;

        /// <summary>
        /// Runs every region through the predefined resource array, whose resources on the region's
        /// tiles decide both the settlement type and what to spawn. Amounts come from the
        /// unconditional roll. Returns the total placed so Execute can fall back to the normal path
        /// when it is zero, and that path then overwrites the settlement type of every region.
        /// </summary>
        private int ExecutePredefinedResources(ResourceSpawner resourceSpawner, Dictionary<Region, SettlementType> settlementTypeMap, ResourceNode[] resourcesFilter) {
            int spawned = 0;
            foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions) {
                // A set, so a resource found on many tiles is spawned once per region with a
                // single rolled amount.
                HashSet<ResourceNode> resourcesToSpawn = new HashSet<ResourceNode>();
                GetRegionSettlementType(region, out RegionTypeThreshold regionType, resourcesToSpawn, resourcesFilter);
                settlementTypeMap[region] = regionType.settlementType;
                // The same array is also passed to the spawner as its filter.
                spawned += SpawnResources(resourceSpawner, region, resourcesToSpawn.ToDictionary(i => i, GetRandomResourceAmount), resourcesFilter, ValidationType.Block);
            }

            return spawned;
        }
        
        /// <summary>
        /// Assigns a region type to every region, spawns each type's resources with all checks,
        /// then records the types. The number of sites placed is not returned.
        /// </summary>
        private void ExecuteNormalResources(ResourceSpawner resourceSpawner, Dictionary<Region, SettlementType> settlementTypeMap) {
            Dictionary<Region, RegionType> selectedRegions = PickRegionTypes();
            foreach (KeyValuePair<Region, RegionType> regionPair in selectedRegions) {
                // Overload resolution picks GetRandomResourceAmount(ResourceSpawnInfo) here, so
                // chance and minAmount apply. A resource with an amount of 0 makes no placement
                // attempts.
                SpawnResources(resourceSpawner, regionPair.Key, regionPair.Value.resources.ToDictionary(i => i.resource, GetRandomResourceAmount), null, ValidationType.All);
            }
            foreach (KeyValuePair<Region, RegionType> regionPair in selectedRegions) {
                settlementTypeMap[regionPair.Key] = regionPair.Value.settlementType;
            }
        }

        /// <summary>
        /// Land and water placement each use their own pooled set, scoped to its own using block,
        /// so land candidates never reach the water pass. The result is the sum of sites placed by
        /// both passes.
        /// </summary>
        private int SpawnResources(ResourceSpawner resourceSpawner, Region region, Dictionary<ResourceNode, int> resources, [CanBeNull] ResourceNode[] resourceFilter, ValidationType validationType) {
            int resourceCount;
            using (HashSetPool<int>.Use(out HashSet<int> validTiles)) {
                GetLandValidTiles(region, validTiles, validationType);
                resourceCount = SpawnLandResources(resourceSpawner, region, resources, validTiles, resourceFilter);
            }

            using (HashSetPool<int>.Use(out HashSet<int> validTiles)) {
                GetWaterValidTiles(region, validTiles);
                resourceCount += SpawnWaterResources(resourceSpawner, resources, validTiles, resourceFilter);
            }

            return resourceCount;
        }

        /// <summary>
        /// Collects the distinct resources the filter array holds on this region's tiles, then
        /// picks a threshold entry. The list order is the priority: if entry A lists coal and entry
        /// B lists iron, a region holding both gets A.
        /// </summary>
        private void GetRegionSettlementType(Region region, out RegionTypeThreshold regionType, HashSet<ResourceNode> resourcesToSpawn, ResourceNode[] resourcesFilter) {
            foreach (int tile in region.tiles) {
                // The array is indexed by tile, so it must cover every tile index in the region.
                ResourceNode resource = resourcesFilter[tile];
                if (resource) {
                    resourcesToSpawn.Add(resource);
                }
            }

            foreach (RegionTypeThreshold type in regionTypeThresholds) {
                foreach (ResourceNode resource in type.resources) {
                    if (resourcesToSpawn.Contains(resource)) {
                        regionType = type;
                        return;
                    }
                }
            }

            regionType = regionTypeThresholds.LastOrDefault();
        }
        
        /// <summary>
        /// Each region type gets a quota of max(1, ceil(regionCount * minCoverage)). For example,
        /// 10 regions with minCoverage 0.25 give ceil(2.5) = 3, and a minCoverage of 0 still gives
        /// 1. Regions are then handed out in region list order through PickRegionType.
        /// </summary>
        private Dictionary<Region, RegionType> PickRegionTypes() {
            List<Region> remainingRegions = ManagerBehaviour<RegionManager>.instance.regions.ToList();
            Dictionary<RegionType, int> regionTypeCoverageMap = new Dictionary<RegionType, int>();
            foreach (RegionType regionType in regionTypes) {
                int count = Mathf.Max(1, Mathf.CeilToInt(remainingRegions.Count * regionType.minCoverage));
                regionTypeCoverageMap[regionType] = count;
            }

            Dictionary<Region, RegionType> selectedRegions = new Dictionary<Region, RegionType>();
            foreach (Region region in remainingRegions) {
                selectedRegions[region] = PickRegionType(regionTypeCoverageMap);
            }

            return selectedRegions;
        }

        /// <summary>
        /// Returns the first type in regionTypes that has quota left and decrements that quota, so
        /// quotas fill in list order. With quotas A = 3 and B = 1, the first three regions get A,
        /// the fourth gets B, and the rest are random. If the quotas add up to more than the region
        /// count, the last types get fewer regions than their quota, or none.
        /// </summary>
        private RegionType PickRegionType(Dictionary<RegionType, int> coverageMap) {
            foreach (RegionType regionType in regionTypes) {
                if (coverageMap.TryGetValue(regionType, out int count)) {
                    // Removing the entry at zero makes TryGetValue fail on the next call, which
                    // moves selection on to the next type.
                    if (--count <= 0) {
                        coverageMap.Remove(regionType);
                    }
                    else {
                        coverageMap[regionType] = count;
                    }
                    return regionType;
                }
            }
            
            // Random.Next excludes its upper bound, so passing Count lets every region type be
            // chosen here.
            int index = world.deterministicRandom.Next(0, regionTypes.Count);
            return regionTypes[index];
        }

        /// <summary>
        /// Filters the region's non-water tiles in parallel batches. Each batch collects into a
        /// local list and locks the shared set once, rather than once per tile.
        /// </summary>
        private void GetLandValidTiles(Region region, [NotNull] HashSet<int> validTiles, ValidationType validationType) {
            int minDistanceToRegionCenterSq = minDistanceToRegionCenter * minDistanceToRegionCenter;
            WorldBlock worldBlock = world.block;
            WorldWater worldWater = world.water;
            Parallel.For(region.tiles.count, WORLD_PARALLEL_BATCH_SIZE_2, (start, count) => {
                List<int> localTiles = new List<int>(WORLD_PARALLEL_BATCH_SIZE);
                for (int i = start; i < count; i++) {
                    int tile = region.tiles[i];
                    if (worldWater.IsWater(tile)) {
                        continue;
                    }

                    // Block check: drops map-border tiles and tiles blocked for building.
                    if (validationType.HasFlag(ValidationType.Block) && (Tile.IsBorder(tile) || worldBlock.IsBlocked(tile, BlockReason.CantBuild))) {
                        continue;
                    }

                    // Compares squared distances, and the ceiling rounds up. A squared distance of
                    // 899.4 counts as 900, which is not below 900, so the tile passes a 30-tile
                    // minimum.
                    if (validationType.HasFlag(ValidationType.Distance) && ((Mathf.CeilToInt(Tile.DistanceSq(tile, region.center)) < minDistanceToRegionCenterSq) || TooCloseToRuins(tile))) {
                        continue;
                    }

                    localTiles.Add(tile);
                }

                lock (validTiles) {
                    validTiles.AddRange(localTiles);
                }
            });
        }

        /// <summary>
        /// Water candidates are non-border water tiles whose highest edge lies below 12 -
        /// minWaterDepth. With minWaterDepth 3 the limit is 9, so a highest edge of 8 passes and
        /// one of 9 is rejected.
        /// </summary>
        private void GetWaterValidTiles(Region region, [NotNull] HashSet<int> validTiles) {
            int maxWaterTerrainHeight = 12 - minWaterDepth;
            WorldWater worldWater = world.water;
            WorldHeight worldHeight = world.height;
            Parallel.For(region.tiles.count, WORLD_PARALLEL_BATCH_SIZE, (start, count) => {
                List<int> localTiles = new List<int>(WORLD_PARALLEL_BATCH_SIZE);
                for (int i = start; i < count; i++) {
                    int tile = region.tiles[i];
                    
                    // Check if water tile
                    if (Tile.IsBorder(tile) || !worldWater.IsWater(tile)) {
                        continue;
                    }
                    
                    // Check depth
                    if (worldHeight.GetEdgeMaxHeight(tile) >= maxWaterTerrainHeight) {
                        continue;
                    }
                    
                    localTiles.Add(tile);
                }
                
                lock (validTiles) {
                    validTiles.AddRange(localTiles);
                }
            });
        }

        /// <summary>
        /// Resets the spawner to the given candidates and filter, then tries each land-capable
        /// resource as many times as its amount. Failed placements are skipped, not retried, so the
        /// count can fall short of the request. Dictionary enumeration order decides which resource
        /// claims tiles first.
        /// </summary>
        private int SpawnLandResources(ResourceSpawner resourceSpawner, Region region, Dictionary<ResourceNode, int> resourceNodes, ICollection<int> validTiles, [CanBeNull] ResourceNode[] resourceFilter) {
            int resourceCount = 0;
            resourceSpawner.Reset(validTiles, resourceFilter);
            foreach (KeyValuePair<ResourceNode, int> entry in resourceNodes) {
                if (!entry.Key.generation.canSpawnOnLand) {
                    continue;
                }

                for (int i = 0; i < entry.Value; i++) {
                    ResourceSite resourceSite = new ResourceSite(entry.Key);
                    if (!resourceSpawner.PlaceResourceSite(resourceSite)) {
                        continue;
                    }
                    
                    // Land sites go to the region that supplied the candidate tiles.
                    region.AddResourceSite(resourceSite);
                    resourceCount++;
                }
            }

            return resourceCount;
        }

        /// <summary>
        /// Compares squared distance against every ruin center and stops at the first one inside
        /// minDistanceToRuins.
        /// </summary>
        private bool TooCloseToRuins(int tile) {
            if (_ruinCenters == null) {
                return false;
            }
            
            int minRuinRangeSq = minDistanceToRuins * minDistanceToRuins;
            foreach (int ruinCenter in _ruinCenters) {
                if (Tile.DistanceSq(tile, ruinCenter) < minRuinRangeSq) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Amount for a resource on the predefined path. The difficulty range is scaled by
        /// amountMap[amountIndex] times the resource's spawnedAmountMultiplier, then rounded. For
        /// example, range 2..4 with multipliers 1.5 and 1 gives 3..6, max + 1 makes 6 reachable,
        /// and the result is raised to at least 1.
        /// </summary>
        private int GetRandomResourceAmount(ResourceNode node) {
            int difficultyIndex = ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex;
            RangedInt difficultyRange = resourceFrequency[difficultyIndex];
            float distanceMultiplier = amountMap[amountIndex] * node.generation.spawnedAmountMultiplier;
            int min = Mathf.RoundToInt(difficultyRange.min * distanceMultiplier);
            int max = Mathf.RoundToInt(difficultyRange.max * distanceMultiplier);
            return Mathf.Max(world.deterministicRandom.Next(min, max + 1), 1);
        }
        
        /// <summary>
        /// Uses the same scaled roll as the overload above, but only when NextDouble falls below
        /// chance. Otherwise it returns minAmount unchanged, with no floor of 1.
        /// </summary>
        private int GetRandomResourceAmount(ResourceSpawnInfo spawnInfo) {
            int amount = spawnInfo.minAmount;
            if (world.deterministicRandom.NextDouble() < spawnInfo.chance) {
                int difficultyIndex = ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex;
                RangedInt difficultyRange = resourceFrequency[difficultyIndex];
                float distanceMultiplier = amountMap[amountIndex] * spawnInfo.resource.generation.spawnedAmountMultiplier;
                int min = Mathf.RoundToInt(difficultyRange.min * distanceMultiplier);
                int max = Mathf.RoundToInt(difficultyRange.max * distanceMultiplier);
                amount = world.deterministicRandom.Next(min, max + 1);
                amount = Mathf.Max(amount, 1);
            }

            return amount;
        }

        /// <summary>
        /// Works like SpawnLandResources but for water-capable resources, and registers each site
        /// with the region that holds its center tile. After each placement, every tile in a square
        /// of side 2 * minDistanceBetweenWaterResources + 1 around that center leaves validTiles.
        /// At the default of 50 that square is 101 by 101 tiles.
        /// </summary>
        private int SpawnWaterResources(ResourceSpawner resourceSpawner, Dictionary<ResourceNode, int> resources, HashSet<int> validTiles, [CanBeNull] ResourceNode[] resourceFilter) {
            int resourceCount = 0;
            resourceSpawner.Reset(validTiles, resourceFilter);
            foreach (KeyValuePair<ResourceNode, int> entry in resources) {
                if (!entry.Key.generation.canSpawnOnWater) {
                    continue;
                }

                for (int i = 0; i < entry.Value; i++) {
                    ResourceSite resourceSite = new ResourceSite(entry.Key);
                    if (!resourceSpawner.PlaceResourceSite(resourceSite)) {
                        continue;
                    }

                    ManagerBehaviour<RegionManager>.instance.GetRegionByTile(resourceSite.center).AddResourceSite(resourceSite);
                    resourceCount++;

                    // Remove tiles around spawned resource so next resources don't overlap
                    Tile.GetCoordinates(resourceSite.center, out int x, out int y);
                    for (int dx = -1 * minDistanceBetweenWaterResources; dx <= minDistanceBetweenWaterResources; dx++) {
                        for (int dy = -1 * minDistanceBetweenWaterResources; dy <= minDistanceBetweenWaterResources; dy++) {
                            int nx = x + dx;
                            int ny = y + dy;
                            // Near the map edge, part of the square falls off the map, and those
                            // coordinates are skipped.
                            if (Tile.IsValid(nx, ny)) {
                                validTiles.Remove(Tile.GetIndex(nx, ny));
                            }
                        }
                    }
                }
            }

            return resourceCount;
        }

        /// <summary>
        /// Ruin centers are read before spawning because the Distance check needs them. The normal
        /// path runs whenever the predefined path placed nothing or had no array to work from. The
        /// settlement map is stored whichever path ran.
        /// </summary>
        public override WGResult Execute(WGBlackboard blackboard) {
            blackboard.TryGetValue("RUIN_CENTERS_BLACKBOARD_ID", out _ruinCenters);
            ResourceSpawner resourceSpawner = new ResourceSpawner(minWaterDepth, panic);
            Dictionary<Region, SettlementType> settlementTypeMap = new Dictionary<Region, SettlementType>();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            int spawnedPredefined = 0;
            if (blackboard.TryGetValue("PREDEFINDED_RESOURCE_SITES", out ResourceNode[] predefinedResourceSites)) {
                spawnedPredefined += ExecutePredefinedResources(resourceSpawner, settlementTypeMap, predefinedResourceSites);
            }
            if (spawnedPredefined <= 0) {
                ExecuteNormalResources(resourceSpawner, settlementTypeMap);
            }
            
            blackboard[SETTLEMENT_TYPE_MAP_BLACKBOARD_ID] = settlementTypeMap;
            Debug.Log($"Resource placement completed in {sw.Elapsed.TotalSeconds:0.000} seconds.");
            return WGResult.Success();
        }

    }
}

/*
 * Settlement-side front for residential growth. It queues house and decoration builds through the
 * ActorBuildingQueue, and on each successful build asks the ResidentialBlockPlanner to lay a road
 * block around the new building; block queries go to the same planner. As a placement decorator it
 * suggests block tiles under the pollution limit for residential prefabs, and accepts other tiles
 * only when they are not beside network-blocked tiles or road intersections. Block tiles are
 * copied out on save and re-added after load, both through the components Awake fetches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class SettlementUrbanPlanner : SettlementBehaviour, ISettlementUrbanPlanner, IPlacementFinderDecorator
    {
	[GameDataObjectProperty(typeof(BuildingCategory))]
	public BuildingCategory residentialCategory;
	[GameDataObjectProperty(typeof(BuildingTag))]
	public BuildingTag housesTag;
	private ActorBuildingQueue _buildingQueue;
	private ResidentialBlockPlanner _blockPlanner;
	[SavegameSerialized]
	private List<int> _savegameBlockTiles;

	private SettlementDecorationConfig[] decorations => settlement.type.decorations;

	/// <summary>
	/// Copies the planner's tiles into the serialized field, then returns the pooled copy.
	/// </summary>
	public void OnSavegameSerialize()
	{
	    _savegameBlockTiles = new List<int>();
	    var blockTiles = GetResidentialBlockTiles();
	    foreach(var tile in blockTiles)
            {
	        _savegameBlockTiles.Add(tile);
	    }
	    ListPool<int>.Return(blockTiles);
	}

	public void AfterSavegameLoad()
	{
	    // Re-adds each saved tile through the planner, then releases the list.
	    foreach(var blockTile in _savegameBlockTiles)
            {
	        _blockPlanner.ForceAddResidentialBlockTile(blockTile);
	    }
	    _savegameBlockTiles = null;
	}

        private void RequestDecorations(int houseCount, int houseIndex)
	{
	    // The target decoration count is density times (houses being requested plus houses already
	    // built), minus decorations already present, and one decoration is requested every N
	    // houses. E.g. 10 new plus 20 existing houses at density 0.1 give floor(3) = 3, minus 1
	    // existing = 2, so N = 10 / 2 = 5 and house indices 4 and 9 each request one.
	    var buildingCountWithTag = houseCount + settlement.buildings.Count(housesTag);
	    foreach(var decoration in decorations)
            {
	        // A decoration entry with no prefabs is rejected with an exception.
	        if(decoration.prefabs.Length == 0)
                {
	            throw new InvalidOperationException();
	        }
	        var existingDecorationCount = 0;
	        foreach(var decorationPrefab in decoration.prefabs)
                {
	            existingDecorationCount += settlement.buildings.Count(decorationPrefab);
	        }
	        var finalDecorationCount = Mathf.FloorToInt(decoration.density * buildingCountWithTag) - existingDecorationCount;
	        if(finalDecorationCount <= 0)
                {
	            continue;
	        }
	        var everyNBuildings = Mathf.Max(1, houseCount / finalDecorationCount);
	        if((houseIndex + 1) % everyNBuildings != 0)
                {
	            continue;
	        }
	        var chosenDecorationPrefab = decoration.prefabs[UnityEngine.Random.Range(0, decoration.prefabs.Length)];
                // Decorations also get a block laid around them once built.
                _buildingQueue.RequestBuilding(chosenDecorationPrefab, settlement.placementContext, args =>
                {
                    if(args.state == BuildingQueueRequestState.SUCCEEDED)
                    {
                        _blockPlanner.TryPlaceBlockAroundBuilding(args.building);
                    }
                });
	    }
	}

        private Building ChooseHousePrefab(SettlementTier tier)
	{
	    return settlement.type.GetHousePrefabs(tier).RandomItem(true);
	}

        private bool MayBlockFurtherExpansion(int tile)
	{
	    // A tile counts here if any of its four neighbours cannot take a network or is a road
	    // intersection.
	    for(var i = 0; i < 4; ++i)
            {
	        var neighbourTile = tile + Tile.dir4[i];
	        if(ManagerBehaviour<World>.instance.block.IsBlocked(neighbourTile, BlockReason.CantBuildNetwork) || IsRoadIntersection(neighbourTile))
                {
	            return true;
	        }
	    }
	    return false;
	}

	private bool IsRoadIntersection(int tile)
	{
	    var roadNetwork = ConnectivityNetworks.Road;
	    if(!roadNetwork.At(tile))
            {
	        return false;
	    }
	    var n = roadNetwork.At(tile + Tile.dir4[(int) Direction.North]);
	    var e = roadNetwork.At(tile + Tile.dir4[(int) Direction.East]);
	    var s = roadNetwork.At(tile + Tile.dir4[(int) Direction.South]);
	    var w = roadNetwork.At(tile + Tile.dir4[(int) Direction.West]);
	    // An intersection is a road tile with two road neighbours at right angles, such as north
	    // and east; a straight north–south road does not count.
	    return n && e || e && s || s && w || w && n;
        }

        /// <summary>
        /// Unlike the tier 2 and 3 commands, this goes through ExpandUrbanArea, so decorations,
        /// tier assignment and block placement follow. If FindTier finds nothing, the settlement's
        /// own tier is used.
        /// </summary>
        [ContextMenu("Build 100 T1 houses")]
        private void BuildTierOneHouses()
	{
	    ExpandUrbanArea(100, FindTier(0));
        }

        [ContextMenu("Build 50 T2 houses")]
        private void BuildTierTwoHouses()
	{
	    BuildHouses(50, FindTier(1));
        }

        [ContextMenu("Build 10 T3 houses")]
        private void BuildTierTrheeHouses()
	{
	    BuildHouses(10, FindTier(2));
        }

	/// <summary>
	/// Returns null when no tier asset has that id.
	/// </summary>
	private SettlementTier FindTier(int tierId)
	{
	    return ((IEnumerable) GameData.instance.GetAssetsRO(typeof(SettlementTier))).Cast<SettlementTier>().FirstOrDefault(x => x.tierId == tierId);
	}

	private void BuildHouses(int count, SettlementTier tier)
	{
	    for(var i = 0; i < count; ++i)
            {
	        _buildingQueue.RequestBuilding(ChooseHousePrefab(tier), settlement.placementContext);
	    }
	}

        protected override void Awake()
	{
	    _buildingQueue = GetComponent<ActorBuildingQueue>();
	    _blockPlanner = GetComponent<ResidentialBlockPlanner>();
	    base.Awake();
        }

        public void GetSuggestedTiles(Building prefab, PlacementContext context, IActor owner, List<int> suggestedTiles)
	{
	    if(!prefab.category.IsInCategory(residentialCategory))
            {
	        return;
	    }
            // Only tiles whose pollution is under the growth config's limit are suggested.
            var blockTiles = GetResidentialBlockTiles();
	    foreach(var tile in blockTiles)
            {
		if(ManagerBehaviour<PollutionManager>.instance.GetPollution(tile) < config.growth.maxAllowedPollution)
                {
		    suggestedTiles.Add(tile);
		}
	    }
	    ListPool<int>.Return(blockTiles);
        }

        public bool ValidateTile(int tile)
	{
	    // Block tiles are always allowed; other tiles pass only when MayBlockFurtherExpansion is
	    // false.
	    return IsResidentialBlockTile(tile) || !MayBlockFurtherExpansion(tile);
        }

        public bool IsResidentialBlockTile(int tile)
	{
	    return _blockPlanner.IsResidentialBlockTile(tile);
        }

        public bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation)
	{
	    return _blockPlanner.CanPlaceBlockAroundBuilding(prefab, tile, rotation);
        }

        public List<int> TryGetBlockPath(Building prefab, int tile, Direction direction, List<int> preAlloc = null)
	{
	    return _blockPlanner.TryGetBlockPath(prefab, tile, direction, preAlloc);
	}

        public void ExpandUrbanArea(int count = 1, SettlementTier tier = null)
	{
	    if(count <= 0)
            {
	        throw new ArgumentOutOfRangeException(nameof(count));
	    }
	    // A null tier falls back to the settlement's current tier through Unity's object
	    // truthiness.
	    tier = tier ? tier : settlement.tier;
	    for(var i = 0; i < count; ++i)
            {
	        // Decorations are requested only for a tier with no previous tier.
	        if(tier.previousTier == null)
                {
	            RequestDecorations(count, i);
	        }
                _buildingQueue.RequestBuilding(ChooseHousePrefab(tier), settlement.placementContext, tier, args =>
                {
                    if(args.state == BuildingQueueRequestState.SUCCEEDED)
                    {
                        // The tier travels with the request, so the house receives the tier it was
                        // queued for before its block is placed.
                        args.building.house.SetTier(args.tier);
                        _blockPlanner.TryPlaceBlockAroundBuilding(args.building);
                    }
                    else
                    {
                        // On failure, all remaining queued requests for that prefab are cancelled.
                        _buildingQueue.CancelRequestsForBuilding(args.prefab);
                    }
	        });
	    }
        }

        public List<int> GetResidentialBlockTiles(List<int> preAlloc = null)
	{
	    return _blockPlanner.GetResidentialBlockTiles(preAlloc);
	}
    }
}

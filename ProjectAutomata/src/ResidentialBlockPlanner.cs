/*
 * Finds and records rectangular residential blocks. Around a building it searches for a rectangle
 * whose road outline the road layer accepts and whose interior holds no road. It then lays that
 * outline as settlement road, marks it important and stores the buildable interior tiles.
 * FindBlockExtents serves both previews of a prefab at a tile and buildings already placed. The
 * stored tile list is read and changed under a lock on itself, and callers receive copies of it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ResidentialBlockPlanner : SettlementBehaviour, ISettlementResetAndSpawnListener
    {
        private SettlementUrbanAreaConfig urbanAreaConfig => config.urbanArea;
	/// <summary>
	/// Reused buffer for the road outline. PlacePathAroundBlock fills it and
	/// TryPlaceBlockAroundBuilding then passes the same contents to MakeTilesImportant, so those
	/// two calls must stay in that order.
	/// </summary>
	private readonly List<int> _path = new List<int>();
	private List<int> _residentialBlockTiles = new List<int>();

	public bool IsResidentialBlockTile(int tile)
	{
	    lock(_residentialBlockTiles)
            {
	        return _residentialBlockTiles.Contains(tile);
	    }
	}

	public bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation)
	{
	    return IsResidentialBlockTile(tile) || FindBlockExtents(prefab, tile, rotation, out var minX, out var maxX, out var minY, out var maxY);
        }

	public void TryPlaceBlockAroundBuilding(Building building)
	{
	    var affectedTiles = ListPool<int>.Get();
	    building.topology.GetAffectedTiles(affectedTiles);
	    lock(_residentialBlockTiles)
            {
	        // If the building covers any stored block tiles, those tiles are removed and the
	        // method returns without searching, so a new block is only laid around a building
	        // placed outside existing blocks. Walking backwards keeps RemoveAt from shifting
	        // indices not yet visited.
	        var initialBlockTileCount = _residentialBlockTiles.Count;
	        for(var i = _residentialBlockTiles.Count - 1; i >= 0; --i)
                {
	            var tile = _residentialBlockTiles[i];
	            if(affectedTiles.Contains(tile))
                    {
	                _residentialBlockTiles.RemoveAt(i);
	            }
	        }
	        if(initialBlockTileCount != _residentialBlockTiles.Count)
                {
	            ListPool<int>.Return(affectedTiles);
	            return;
	        }
	    }
	    ListPool<int>.Return(affectedTiles);
	    if(!FindBlockExtents(building, out var minX, out var maxX, out var minY, out var maxY))
            {
	        return;
	    }
	    PlacePathAroundBlock(minX, maxX, minY, maxY);
	    settlement.MakeTilesImportant(_path);
	    AddBlock(minX, maxX, minY, maxY);
        }

	/// <summary>
	/// Fills preAlloc, or a pooled list when it is null, with the block outline including corners.
	/// When no block fits, the list comes back unchanged.
	/// </summary>
	public List<int> TryGetBlockPath(Building prefab, int tile, Direction rotation, List<int> preAlloc = null)
	{
	    ListPool<int>.GetIfNull(ref preAlloc);
	    if(!FindBlockExtents(prefab, tile, rotation, out var minX, out var maxX, out var minY, out var maxY))
            {
	        return preAlloc;
	    }
	    PathHelper.MakePath(minX, minY, maxX, maxY, preAlloc, PathHelper.MakePathOptions.INCLUDE_CORNERS);
	    return preAlloc;
        }

	/// <summary>
	/// Copies the tiles under the lock so the caller can iterate without holding it; callers here
	/// hand the copy back to ListPool.
	/// </summary>
	public List<int> GetResidentialBlockTiles(List<int> preAlloc = null)
	{
	    ListPool<int>.GetIfNull(ref preAlloc);
	    lock(_residentialBlockTiles)
            {
	        foreach(int tile in _residentialBlockTiles)
                {
		    preAlloc.Add(tile);
		}
	    }
	    return preAlloc;
        }

	public void ForceAddResidentialBlockTile(int tile)
	{
	    lock(_residentialBlockTiles)
            {
	        _residentialBlockTiles.Add(tile);
	    }
        }

	/// <summary>
	/// Measures the footprint from the path around it and sizes a block from the tile coordinates
	/// and urban config. It then returns the first shifted placement whose outline validates and
	/// whose interior has no road; on false the out values are those of the last candidate tried,
	/// or zero if none was.
	/// </summary>
	private bool FindBlockExtents(Building prefab, int tile, Direction rotation, out int minX, out int maxX, out int minY, out int maxY)
	{
	    minX = maxX = minY = maxY = 0;
	    var path = ListPool<int>.Get();
	    prefab.topology.GetPathAroundBuilding(tile, rotation, path, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
	    var lowestPathCornerX = int.MaxValue;
	    var highestPathCornerX = int.MinValue;
	    var lowestPathCornerY = int.MaxValue;
	    var highestPathCornerY = int.MinValue;
	    foreach(int tileInPath in path)
            {
	        Tile.GetCoordinates(tileInPath, out var x, out var y);
	        lowestPathCornerX = Mathf.Min(lowestPathCornerX, x);
	        highestPathCornerX = Mathf.Max(highestPathCornerX, x);
	        lowestPathCornerY = Mathf.Min(lowestPathCornerY, y);
	        highestPathCornerY = Mathf.Max(highestPathCornerY, y);
	    }
	    ListPool<int>.Return(path);
	    // The path skips corners and lies one tile outside the footprint, so span minus one is the
	    // footprint size: a 2-wide building at x 10..11 has path tiles at x 9 and 12, and 12 - 9 -
	    // 1 = 2.
	    var buildingWidth = highestPathCornerX - lowestPathCornerX - 1;
	    var buildingHeight = highestPathCornerY - lowestPathCornerY - 1;
	    Tile.GetCoordinates(tile, out var tileX, out var tileY);
	    // The raw width is x modulo maxBlockWidth + 1, clamped between max(building width,
	    // minBlockWidth) and maxBlockWidth; with maxBlockWidth 6 and tileX 10 this gives 10 % 7 =
	    // 3.
	    var blockWidth = tileX % (urbanAreaConfig.maxBlockWidth + 1);
	    blockWidth = Mathf.Clamp(blockWidth, Mathf.Max(buildingWidth, urbanAreaConfig.minBlockWidth), urbanAreaConfig.maxBlockWidth);
	    var blockHeight = tileY % (urbanAreaConfig.maxBlockHeight + 1);
	    var minBlockHeight = Mathf.Max(buildingHeight, urbanAreaConfig.minBlockHeight);
	    // The minimum height grows one row at a time until the area reaches minBlockArea, e.g.
	    // width 3 and minBlockArea 10 raise 2 to 4. The maximum is then lifted so it is never
	    // below that minimum.
	    while(blockWidth * minBlockHeight < urbanAreaConfig.minBlockArea)
            {
	        ++minBlockHeight;
	    }
	    var maxBlockHeight = Mathf.Max(minBlockHeight, urbanAreaConfig.maxBlockHeight);
	    blockHeight = Mathf.Clamp(blockHeight, minBlockHeight, maxBlockHeight);
	    var roadNetwork = ConnectivityNetworks.Road;
	    var networkRealityLayer = roadNetwork.realityLayer;
	    // dx and dy shift the block left and down from the lower-left path corner by at most the
	    // spare width and height, so every candidate still encloses the footprint. maxX and maxY
	    // sit blockWidth + 1 and blockHeight + 1 past the minimum, leaving exactly blockWidth by
	    // blockHeight interior tiles.
	    for(var dx = 0; dx <= blockWidth - buildingWidth; ++dx)
            {
	        for(var dy = 0; dy <= blockHeight - buildingHeight; ++dy)
                {
	            minX = lowestPathCornerX - dx;
	            minY = lowestPathCornerY - dy;
	            maxX = minX + blockWidth + 1;
	            maxY = minY + blockHeight + 1;
	            var blockPath = ListPool<int>.Get();
	            PathHelper.MakePath(minX, minY, maxX, maxY, blockPath, PathHelper.MakePathOptions.INCLUDE_CORNERS);
	            string errorDescriptionIgnored;
	            if(networkRealityLayer.ValidatePathPlacement(blockPath, out errorDescriptionIgnored))
                    {
	                ListPool<int>.Return(blockPath);
	                if(!BlockContainsRoads(roadNetwork, minX, maxX, minY, maxY))
                        {
		            return true;
	                }
	            }
                    else
                    {
	                ListPool<int>.Return(blockPath);
	            }
	        }
	    }
	    return false;
        }

	private bool FindBlockExtents(Building building, out int minX, out int maxX, out int minY, out int maxY)
	{
	    var tile = building.tile;
	    var rotation = building.rotation;
	    return FindBlockExtents(building.prefab, tile, rotation, out minX, out maxX, out minY, out maxY);
	}

	private bool BlockContainsRoads(ConnectivityNetwork network, int minX, int maxX, int minY, int maxY)
	{
	    for(var x = minX + 1; x < maxX; ++x)
            {
	        for(var y = minY + 1; y < maxY; ++y)
                {
	            if(network.At(Tile.GetIndex(x, y)))
                    {
	                return true;
	            }
	        }
	    }
	    return false;
        }

	private void PlacePathAroundBlock(int minX, int maxX, int minY, int maxY)
	{
	    _path.Clear();
	    PathHelper.MakePath(minX, minY, maxX, maxY, _path, PathHelper.MakePathOptions.INCLUDE_CORNERS);
	    ConnectivityNetworks.Road.realityLayer.PlacePath(_path, settlement, null, ConnectivityNetworkLayer.PlaceOptions.FORCE_REPLACE_OWNER);
        }

	/// <summary>
	/// Adds only the interior tiles, strictly inside the outline, skipping any the world marks as
	/// blocked for building.
	/// </summary>
	private void AddBlock(int minX, int maxX, int minY, int maxY)
	{
	    lock(_residentialBlockTiles)
            {
	        for(var x = minX + 1; x < maxX; ++x)
                {
	            for(var y = minY + 1; y < maxY; ++y)
                    {
	                var tile = Tile.GetIndex(x, y);
	                if(!ManagerBehaviour<World>.instance.block.IsBlocked(tile, BlockReason.CantBuild))
                        {
	                    _residentialBlockTiles.Add(tile);
	                }
	            }
	        }
	    }
        }

	public bool CanResetAndSpawn(out string error)
	{
	    error = null;
	    return true;
        }

	public void ResetAndSpawn(int population)
	{
	    _residentialBlockTiles.Clear();
	}
    }
}

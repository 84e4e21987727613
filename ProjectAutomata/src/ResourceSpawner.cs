/*
 * Places resource sites on the map. A spawner holds a set of allowed tiles and an optional
 * per-tile filter. PlaceResourceSite tries shuffled candidate tiles as centres until one has a
 * free core and more ring tiles than the node count. It then blocks the core, creates the nodes on
 * random ring tiles and removes every used tile from the allowed set. One spawner can place
 * several sites in turn, since each placement shrinks that set, and Reset swaps in a new set and
 * filter.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
public class ResourceSpawner
{
    ICollection<int> _tileRange;
    ResourceNode[] _resourceFilter;
    /// <summary>
    /// Largest number of candidate centres that may fail the placement check before giving up.
    /// </summary>
    int _panic = 100;
    int _minWaterDepth = 3;

    public ResourceSpawner(int minWaterDepth,int panic, ICollection<int> possibleTiles = null, ResourceNode[] resourceFilter = null)
    {
        _minWaterDepth = minWaterDepth;
        _panic = panic;
        Reset(possibleTiles, resourceFilter);
    }

    /// <summary>
    /// The tile collection is kept by reference and shrinks as sites are placed, so the caller's
    /// collection changes too.
    /// </summary>
    public void Reset(ICollection<int> possibleTiles, [CanBeNull] ResourceNode[] resourceFilter)
    {
        _tileRange = possibleTiles;
        _resourceFilter = resourceFilter;
    }

    /// <summary>
    /// Try to place resource site in world.
    /// </summary>
    /// <param name="site">Resource site to place</param>
    /// <returns>True if site placed</returns>
    public bool PlaceResourceSite(ResourceSite site)
    {
        int resource = -1;
        // Next excludes its upper bound, hence the +1: a density of 3 to 5 yields 3, 4 or 5 nodes.
        int resourcesCount = ManagerBehaviour<World>.instance.deterministicRandom.Next(site.resource.generation.minDensity, site.resource.generation.maxDensity + 1);
        if (_tileRange.Count <= 0)
        {
            return false;
        }
        int panic = 0;

        var tileRanges = ListPool<int>.Get();
        try
        {
            // Iterating a copy lets _tileRange shrink during placement.
            tileRanges.AddRange(_tileRange);
            // The range is filled from parallel batches, so its order is sorted out before the
            // shuffle that the world's seed decides.
            tileRanges.Sort();
            tileRanges.Shuffle();
            foreach (int t in tileRanges)
            {
                // Stops once a centre has been placed, or after _panic failed centre checks.
                if (resource >= 0 || panic >= _panic)
                    break;

                resource = t;

                // Tiles whose filter entry holds another resource are skipped without counting as
                // a failure.
                if (_resourceFilter != null && _resourceFilter[resource] != site.resource)
                {
                    resource = -1;
                    continue;
                }

                // There must be strictly more ring tiles than nodes, so 4 candidates are not
                // enough for 4 nodes.
                if (!CanPlaceRecourceCenter(resource, site.resource.generation.canSpawnOnWater,
                        site.resource.generation.spawnRadius, _tileRange, out var possibleTiles,
                        out List<int> centerTiles) || possibleTiles.Count <= resourcesCount)
                {
                    panic++;
                    resource = -1;
                    continue;
                }
                site.center = resource;
                for (int c = 0; c < centerTiles.Count; c++)
                {
                    _tileRange.Remove(centerTiles[c]);
                    // Core tiles are marked as a resource site, so later checks treat them as
                    // blocked.
                    ref var blockedReason = ref ManagerBehaviour<World>.instance.block.blocked[centerTiles[c]];
                    blockedReason |= BlockReason.ResorceSite;
                }

                for (int i = 0; i < resourcesCount; i++)
                {
                    // Each node takes a random ring tile, which is then removed from both the
                    // allowed set and the candidates.
                    int place = possibleTiles.RandomItem();
                    _tileRange.Remove(place);
                    site.AddNode(ResourceNode.Create(site.resource, place));
                    possibleTiles.Remove(place);
                }
                possibleTiles.Clear();
            }
            if (resource < 0)
            {
                if (panic >= _panic)
                    Debug.LogWarning($"Placing Recource {site.resource.resourceProduct.productName} panicked after {_panic} attempts");
                else
                    Debug.LogWarning($"Could not find valid spot for Recource {site.resource.resourceProduct.productName}");
            }
        }
        finally
        {
            ListPool<int>.Return(tileRanges);
        }

        return resource > 0;
    }

    /// <summary>
    /// Checks if resource can be placed at a given tile.
    /// </summary>
    public bool CanPlaceResource(int place, bool needsSpaceAround, bool water)
    {
        var blockReasonFilter = BlockReason.CantBuild;
        if (water) blockReasonFilter = BlockReason.CantBuildResourceOnWater;

        if (ManagerBehaviour<World>.instance.block.IsBlocked(place, blockReasonFilter) && (water || !World.Water.IsWater(place))) //ignore blocked tiles but place water on water.
            return false;
        if (!water && ManagerBehaviour<World>.instance.biomes.GetBiome(place) == Biome.SHORE)
            return false;
        // A water tile whose highest edge is above 12 minus the minimum depth fails; with a depth
        // of 3, heights above 9 are rejected.
        if (water && ManagerBehaviour<World>.instance.height.GetEdgeMaxHeight(place) > 12 - _minWaterDepth )
            return false;

        if (needsSpaceAround)
        {
            // Neighbours are checked without spacing of their own, so the recursion goes only one
            // ring deep.
            for (int i = 0; i < Tile.dir8.Length; i++)
            {
                if (!CanPlaceResource(place + Tile.dir8[i], false, water))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scans the square from -max to max-1 around the tile. Tiles with both offsets within
    /// radius.min form the core, and every one of them must pass CanPlaceCenter and lie in the
    /// range, or the centre fails. Other tiles become node candidates when they are within
    /// radius.max, in the range and placeable. With min 1 and max 4 the core is 3 by 3 tiles.
    /// </summary>
    bool CanPlaceRecourceCenter(int tile, bool water, RangedInt radius, ICollection<int> tileRange, out List<int> possibleTiles, out List<int> centerTiles)
    {
        possibleTiles = new List<int>();
        centerTiles = new List<int>();

        var res = Tile.GetCoordinatesVector(tile);

        Vector2Int coords = Vector2Int.zero;
        for (coords.x = -radius.max; coords.x < radius.max; coords.x++)
        {
            for (coords.y = -radius.max; coords.y < radius.max; coords.y++)
            {
                int current = Tile.GetIndex(res + coords);

                if (Mathf.Abs(coords.x) > radius.min || Mathf.Abs(coords.y) > radius.min)
                {
                    if ((Tile.Distance(tile, current) > radius.max) || !tileRange.Contains(current) ||
                        !CanPlaceResource(current, false, water)) continue;
                    possibleTiles.Add(current);
                }
                else
                {
                    if (!CanPlaceCenter(current, water) || !tileRange.Contains(current))
                        return false;
                    centerTiles.Add(current);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Tests a fixed block mask that differs for land and water, and a water centre must also lie
    /// on water.
    /// </summary>
    bool CanPlaceCenter(int tile, bool water)
    {
        BlockReason blockReason = (BlockReason)(water ? 184 : 4027);
        if (ManagerBehaviour<World>.instance.block.IsBlocked(tile, blockReason))
        {
            return false;
        }
        if (water && !World.Water.IsWater(tile))
        {
            return false;
        }

        return true;
    }

}
}

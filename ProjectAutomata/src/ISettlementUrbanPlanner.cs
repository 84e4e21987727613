/*
 * Planning contract for a settlement's urban area. It validates tiles, expands the area by a count
 * and tier, and answers queries about residential block tiles and about block paths around a
 * building placed with a given rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public interface ISettlementUrbanPlanner
    {
        bool ValidateTile(int tile);

        void ExpandUrbanArea(int count = 1, SettlementTier tier = null);

        bool IsResidentialBlockTile(int tile);
        List<int> GetResidentialBlockTiles(List<int> preAlloc = null);
        
        bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation);
        List<int> TryGetBlockPath(Building prefab, int tile, Direction direction, List<int> preAlloc = null);
    }
}

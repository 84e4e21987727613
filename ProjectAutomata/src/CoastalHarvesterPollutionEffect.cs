/*
 * Narrows a harvester's affected coordinates to the tiles tagged with waterTag, found from the
 * building's own tile and facing direction, instead of the full set of affected tiles the base
 * class uses.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Just a simple basic coast harvester.
    /// </summary>
    public class CoastalHarvesterPollutionEffect : HarvesterPollutionEffect
    {
        public string waterTag;
        
        protected override void InitializeAffectedCoords(List<Int2> affectedCoords)
        {
            var tileIndex = Tile.GetIndex(transform.position);
            var direction = (Direction) Tile.GetDirection(transform.rotation);
            
            var affectedTiles = ListPool<int>.Get();
            building.topology.GetAffectedTilesWithTag(tileIndex, direction, waterTag, affectedTiles);
            foreach (var at in affectedTiles)
            {
                affectedCoords.Add(Tile.GetCoordinates(at));
            }
            ListPool<int>.Return(affectedTiles);
        }
    }
}

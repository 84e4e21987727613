/*
 * Computes a central reference point for the buildings, modules, connectivity tiles and bridges
 * chosen for a new blueprint, and expresses their positions as offsets from it. Init must run
 * first, because every Get method subtracts the stored centre.
 */
using BuildModes;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
    public class BlueprintPositionsCalculator
    {
        private Vector3 _centralPosition;

        public Vector3 centralPosition => _centralPosition;

        /// <summary>
        /// The terrain height computed for the centre is discarded here, so vertical offsets equal
        /// each item's own world height.
        /// </summary>
        public void Init(BlueprintCreationData data)
        {
            _centralPosition = CalculateCentralPosition(data);
            _centralPosition.y = 0;

        }

        /// <summary>
        /// Snaps the building to the centre of the tile under its position but keeps its own
        /// height, then subtracts the centre.
        /// </summary>
        public Vector3 GetPosition(Building building)
        {
            var pos = building.gameObject.transform.position;
            //Get tile in the center of the building
            var tile = Tile.GetIndex(pos);
            var tileCenter = Tile.GetPositionTileCenter(tile);
            tileCenter.y = pos.y;

            return tileCenter - _centralPosition;
        }

        /// <summary>
        /// A module's offset is that of its building.
        /// </summary>
        public Vector3 GetPosition(Module module)
        {
            return GetPosition(module.building);
        }

        public Vector3 GetPositionForConnectivityTile(int connectivityTile)
        {
            return Tile.GetPosition(connectivityTile) - _centralPosition;
        }

        /// <summary>
        /// Averages the tile positions of every building and allowed module, every connectivity
        /// tile, and four points per bridge, each counting once. Example: tiles at x 0 and x 4 plus
        /// one bridge whose four points sit at x 2 give (0+4+8)/6 = 2. The y is then set from the
        /// terrain level of the tile under the average.
        /// </summary>
        private Vector3 CalculateCentralPosition(BlueprintCreationData data)
        {
            Vector3 averagePosition = Vector3.zero;
            int allTilesCount = 0;
            var tilesOfTheObject = ListPool<int>.Get();

            foreach (Building building in data.buildings)
            {
                building.topology.GetAffectedTiles(tilesOfTheObject);
                if (building.isModuleOwner)
                {
                    foreach (Module m in building.moduleOwner.modules)
                    {
                        if (BlueprintCreateMode.ModuleAllowedForBlueprint(m))
                            m.building.topology.GetAffectedTiles(tilesOfTheObject);
                    }
                }
            }
            
            foreach (var tile in tilesOfTheObject)
            {
                averagePosition += Tile.GetPosition(tile);
                allTilesCount++;
            }

            ListPool<int>.Return(tilesOfTheObject);

            foreach (var tile in data.connectivityTiles)
            {
                var pos = Tile.GetPosition(tile);
                averagePosition += pos;
                allTilesCount++;
            }

            foreach (var bridgeData in data.bridges)
            {
                averagePosition += bridgeData.rampOnePos;
                averagePosition += bridgeData.rampTwoPos;
                averagePosition += bridgeData.roadOnePos;
                averagePosition += bridgeData.roadTwoPos;
                ++allTilesCount;
                ++allTilesCount;
                ++allTilesCount;
                ++allTilesCount;
            }

            averagePosition /= allTilesCount;

            var tileOn = Tile.GetIndex(averagePosition);

            averagePosition.y = World.Height.GetHeightTile(tileOn) * World.Height.levelHeight;

            return averagePosition;
        }
    }
}

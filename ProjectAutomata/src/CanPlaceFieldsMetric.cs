/*
 * Scores a placement by how many building-sized blocks beside it could hold a field, looking only
 * on the sides away from its road connection. Each candidate block is offset from the building's
 * minimum corner by whole widths and heights. CountIfValid accepts a block only when every tile is
 * buildable and lies in a region whose permit owner is the evaluating owner. Search stops once
 * fieldCount blocks are found, and finding none discards.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Can Place Fields")]
    public class CanPlaceFieldsMetric : AiBuildingPlacementEvaluationMetric
    {
        public int fieldCount = 3;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            System.Collections.Generic.List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            // The road tile's position against the building extents picks which side to search.
            var road = prefab.topology.GetAnyConnectionTile(placement.tile, placement.rotation, "Road");
            Tile.GetCoordinates(road, out var roadX, out var roadY);

            prefab.topology.GetExtents(placement.tile, placement.rotation, out var extents);

            var minX = extents.minX;
            var minY = extents.minY;
            var maxX = extents.maxX;
            var maxY = extents.maxY;
            var w = extents.width;
            var h = extents.height;

            int fieldsFound = 0;

            // Road to the right: the loop variables are swapped in the call. y gives horizontal
            // offsets of -1 or 0 widths and x vertical offsets of -1 to 1 heights, covering the
            // left column and the blocks above and below.
            if (roadX > maxX)
            {
                for (int y = -1; y <= 0; y++)
                {
                    if (fieldsFound >= fieldCount)
                    {
                        break;
                    }
                    
                    for (int x = -1; x <= 1; x++)
                    {
                        if (fieldsFound >= fieldCount)
                        {
                            break;
                        }

                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        fieldsFound += CountIfValid(owner, minX + y * w, minY + x * h, w, h);
                    }
                }
            }
            else if (roadX < minX)
            {
                // Road to the left: horizontal offsets 0 and 1 widths, vertical -1 to 1 heights,
                // so the right column plus the blocks above and below.
                for (int x = 0; x <= 1; x++)
                {
                    if (fieldsFound >= fieldCount)
                    {
                        break;
                    }

                    for (int y = -1; y <= 1; y++)
                    {
                        if (fieldsFound >= fieldCount)
                        {
                            break;
                        }

                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        fieldsFound += CountIfValid(owner, minX + x * w, minY + y * h, w, h);
                    }
                }
            }
            else if (roadY > maxY)
            {
                // Road at larger y: vertical offsets -1 and 0 heights, so the row at smaller y
                // plus the blocks to either side.
                for (int x = -1; x <= 1; x++)
                {
                    if (fieldsFound >= fieldCount)
                    {
                        break;
                    }
                        
                    for (int y = -1; y <= 0; y++)
                    {
                        if (fieldsFound >= fieldCount)
                        {
                            break;
                        }
                        
                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        fieldsFound += CountIfValid(owner, minX + x * w, minY + y * h, w, h);
                    }
                }
            }
            else
            {
                // Any other road position searches vertical offsets 0 and 1 heights, the row at
                // larger y plus the blocks to either side.
                for (int x = -1; x <= 1; x++)
                {
                    if (fieldsFound >= fieldCount)
                    {
                        break;
                    }

                    for (int y = 0; y <= 1; y++)
                    {
                        if (fieldsFound >= fieldCount)
                        {
                            break;
                        }
                        
                        if (x == 0 && y == 0)
                        {
                            continue;
                        }

                        fieldsFound += CountIfValid(owner, minX + x * w, minY + y * h, w, h);
                    }
                }
            }

            // With fieldCount 3, two blocks give 0.5 * 2 / 3 ≈ 0.33 and three give 1. A fieldCount
            // of 0 ends every loop before counting, so the placement is discarded.
            evaluation.discard = fieldsFound == 0;
            evaluation.score = (fieldsFound >= fieldCount) ? 1f : (0.5f * fieldsFound / fieldCount);
        }

        /// <summary>
        /// Checks the width by height block whose lowest corner is (x, y); the first blocked tile,
        /// or tile in a region permitted to another owner, rejects it.
        /// </summary>
        private int CountIfValid(IActor owner, int x, int y, int width, int height)
        {
            var block = ManagerBehaviour<World>.instance.block;
            var regionManager = ManagerBehaviour<RegionManager>.instance;
            var regionOwner = ManagerBehaviour<PermitManager>.instance;
            
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var tile = Tile.GetIndex(x + i, y + j);

                    if (block.IsBlocked(tile, BlockReason.CantBuild))
                    {
                        return 0;
                    }
                    
                    var region = regionManager.GetRegionByTile(tile);

                    var ownerOfRegion = regionOwner.GetPermitOwner(region);
                    
                    if (ownerOfRegion != owner)
                    {
                        return 0;
                    }
                }
            }
            
            return 1;
        }
    }
}

/*
 * Discards a placement unless a water tile lies on one of the square rings around it. The rings
 * reach out to the prefab's module owner radius times ownerRangeMultiplier. The score stays 1
 * either way.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Water Within Range Metric")]
    public class WaterWithinRangeMetric : AiBuildingPlacementEvaluationMetric {
        public float ownerRangeMultiplier = .5f;

        private int _worldSize;
        private WorldWater _worldWater;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {

            evaluation.score = 1f;
            evaluation.discard = false;

            // World size and water are read again on each call for IsValidWaterTile to use.
            _worldSize = World.Size;
            _worldWater = ManagerBehaviour<World>.instance.water;
            
            Tile.GetCoordinates(placement.tile, out int placementX, out int placementY);
            // Example: a radius of 10 with multiplier 0.5 gives 5 rings.
            int maxRadius = Mathf.RoundToInt(prefab.moduleOwner.radius * ownerRangeMultiplier);
            
            // Searches from the largest ring inward and returns at the first water tile. The
            // placement tile itself, r = 0, is never checked, so a radius that rounds to 0 always
            // discards.
            for (int r = maxRadius; r > 0; r--) {
                int xMin = placementX - r;
                int xMax = placementX + r;
                int yMin = placementY - r;
                int yMax = placementY + r;
                
                // The four loops walk the top row, right column, bottom row and left column,
                // visiting each ring tile; the corners are shared by the two row loops.
                for (int x = xMin; x <= xMax; x++)
                    if (IsValidWaterTile(x, yMax))
                        return;
                    
                for (int y = yMax - 1; y > yMin; y--)
                    if (IsValidWaterTile(xMax, y))
                        return;
                    
                for (int x = xMax; x >= xMin; x--)
                    if (IsValidWaterTile(x, yMin))
                        return;
                    
                for (int y = yMin + 1; y < yMax; y++)
                    if (IsValidWaterTile(xMin, y))
                        return;
            }
            
            evaluation.discard = true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsValidWaterTile(int x, int y) =>
            x >= 0 && x < _worldSize &&
            y >= 0 && y < _worldSize &&
            _worldWater.IsWater(Tile.GetIndex(x, y));
    }
}

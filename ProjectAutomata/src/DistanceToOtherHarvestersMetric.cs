/*
 * Scores a placement by its distance to the hub's existing modules, taken as the larger of the
 * column and row gaps from the placement's anchor tile. A module closer than minDistance discards
 * it. Otherwise the score is the nearest module's distance over preferredDistance, at most 1, and
 * without a hub the score is 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Distance To Other Harvesters")]
    public class DistanceToOtherHarvestersMetric : AiBuildingPlacementEvaluationMetric
    {
        public int preferredDistance = 8;
        public int minDistance;
        
        public override void Evaluate(Placement placement, 
            IActor owner, 
            Building prefab, 
            PlacementContext context,
            List<int> affectedTiles, 
            out PlacementEvaluation evaluation)
        {
            evaluation.score = 1f;
            evaluation.discard = false;

            var hub = context.hub;
            
            if (hub == null)
            {
                return;
            }

            var modules = hub.moduleOwner.modules;
            
            Tile.GetCoordinates(placement.tile, out var x, out var y);
                        
            foreach (var module in modules)
            {
                var tile = module.building.tile;

                Tile.GetCoordinates(tile, out var otherX, out var otherY);
                var deltaX = Mathf.Abs(otherX - x);
                var deltaY = Mathf.Abs(otherY - y);

                var distance = Mathf.Max(deltaX, deltaY);
                
                if (distance < minDistance)
                {
                    evaluation.discard = true;
                    return;
                }
                
                // With preferredDistance 8 and modules 12 and 4 away, the score is min(1, 1.5,
                // 0.5) = 0.5.
                evaluation.score = Mathf.Min(evaluation.score, ((float)distance) / preferredDistance);
            }
        }
    }
}

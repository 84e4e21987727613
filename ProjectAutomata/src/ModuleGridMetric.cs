/*
 * Keeps a module only on the hub's grid: matching orientation, minimum corner offset from the
 * hub's by zero or one side length on each axis, and not past the hub side facing the hub's road.
 * Passing modules score 1, and context.hub must be set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Module Grid")]
    public class ModuleGridMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;

            var hub = context.hub;
            hub.topology.GetExtents(out var hubExtents);

            prefab.topology.GetExtents(placement.tile, placement.rotation, out var buildingExtents);

            // A square hub or building passes the orientation test; only a wide one paired with a
            // tall one is discarded.
            if (((hubExtents.width > hubExtents.height) && (buildingExtents.width < buildingExtents.height)) ||
                ((hubExtents.width < hubExtents.height) && (buildingExtents.width > buildingExtents.height)))
            {
                evaluation.discard = true;
                return;
            }
        
            var longestSide = Mathf.Max(hubExtents.width, buildingExtents.width);
            var shortestSide = Mathf.Max(hubExtents.height, buildingExtents.height);
            var deltaMinX = Mathf.Abs(buildingExtents.minX - hubExtents.minX);
            var deltaMinY = Mathf.Abs(buildingExtents.minY - hubExtents.minY);
            
            // Offsets are absolute, so both neighbours on an axis pass: with widths of 4,
            // deltaMinX of 0 or 4 is kept and 2 discarded.
            evaluation.discard =
                (deltaMinX != 0 && deltaMinX != longestSide) ||
                (deltaMinY != 0 && deltaMinY != shortestSide);
        
            if (evaluation.discard)
            {
                return;
            }
        
            // we reach this point when it's a 'real module on a valid grid point'
            
            var hubRoad = hub.topology.GetRoadConnection();
            // A module reaching past the hub edge on the road's side is discarded, e.g. a road
            // left of the hub with the building's minX below the hub's minX.
            Tile.GetCoordinates(hubRoad, out var hubRoadX, out var hubRoadY);
            
            evaluation.discard =
                ((hubRoadX < hubExtents.minX) && (buildingExtents.minX < hubExtents.minX)) ||
                ((hubRoadX > hubExtents.maxX) && (buildingExtents.maxX > hubExtents.maxX)) ||
                ((hubRoadY < hubExtents.minY) && (buildingExtents.minY < hubExtents.minY)) ||
                ((hubRoadY > hubExtents.maxY) && (buildingExtents.maxY > hubExtents.maxY));
        }
    }
}

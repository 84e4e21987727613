/*
 * Discards a placement unless every tile of its connecting paths lies on a cluster grid line
 * measured from the warehouse extents after Extrude(1); passing placements score 1.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cluster Path")]
    public class ClusterPathMetric : ClusterMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            System.Collections.Generic.List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();

            evaluation.score = 1f;

            context.warehouse.building.topology.GetExtents(out var warehouseExtents);
            warehouseExtents.Extrude(1);

            var paths = placement.paths;
            
            for (int i = 0, len = paths.Count; i < len; i++)
            {
                var p = paths[i].tiles;
                for (int j = 0, len2 = p.Count; j < len2; j++)
                {
                    Tile.GetCoordinates(p[j], out var x, out var y);
                    
                    // A tile passes on either axis, so a path may run along a row line or a column
                    // line and turn where they cross.
                    if (!IsOnAnyClusterLine(x, y, warehouseExtents))
                    {
                        evaluation.discard = true;
                        return;
                    }
                }
            }
        }
    }
}

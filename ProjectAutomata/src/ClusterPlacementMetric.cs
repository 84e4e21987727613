/*
 * Keeps a building inside one cluster block. Its connection tile on the given network must sit on
 * a grid line but off the warehouse extents' border, and no column or row the building spans may
 * be a grid line. Columns or rows inside the warehouse's span set the score to negative infinity
 * and discard unless allowPlacementOutsideBlocks is set.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cluster Placement")]
    public class ClusterPlacementMetric : ClusterMetric
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))] public ConnectivityNetwork network;
        public bool allowPlacementOutsideBlocks = true;
        
        public override void Evaluate(Placement placement,
            IActor owner,
            Building prefab,
            PlacementContext context,
            System.Collections.Generic.List<int> affectedTiles,
            out PlacementEvaluation evaluation)
        {
            evaluation = new PlacementEvaluation();
            
            evaluation.score = 1f;

            context.warehouse.building.topology.GetExtents(out var warehouseExtents);
            warehouseExtents.Extrude(1);
            
            var connectionTile = prefab.topology.GetAnyConnectionTile(placement.tile, placement.rotation, network.networkName);
            // A negative connection tile skips this check.
            if (connectionTile >= 0 && !EvaluateConnectionTile(connectionTile, warehouseExtents))
            {
                evaluation.discard = true;
                return;
            }
            
            prefab.topology.GetExtents(placement.tile, placement.rotation, out var extent);

            // Columns are checked first, then rows; a grid line under the footprint discards at
            // once, whatever allowPlacementOutsideBlocks says.
            for (int i = extent.minX; i <= extent.maxX; i++)
            {
                if (IsOnVerticalClusterLine(i, warehouseExtents))
                {
                    evaluation.discard = true;
                    return;
                }

                if (warehouseExtents.ContainsHorizontal(i))
                {
                    // Negative infinity makes the evaluator's mean of metrics negative infinity
                    // too, so a kept placement ends with a score below any finite one.
                    evaluation.score = float.NegativeInfinity;
                    evaluation.discard = !allowPlacementOutsideBlocks;
                    
                    if (evaluation.discard) 
                    {
                        return;
                    }
                }
            }

            for (int i = extent.minY; i <= extent.maxY; i++)
            {
                if (IsOnHorizontalClusterLine(i, warehouseExtents))
                {
                    evaluation.discard = true;
                    return;
                }
                
                if (warehouseExtents.ContainsVertical(i))
                {
                    evaluation.score = float.NegativeInfinity;
                    evaluation.discard = !allowPlacementOutsideBlocks;
                    
                    if (evaluation.discard)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a connection tile off every grid line or on the border of the extruded
        /// warehouse extents.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool EvaluateConnectionTile(int connectionTile, BuildingExtents warehouseExtents)
        {
            Tile.GetCoordinates(connectionTile, out var x, out var y);

            if (!IsOnAnyClusterLine(x, y, warehouseExtents))
            {
                return false;
            }

            // With extents 10..14 by 20..24, tile (10,22) is refused here, while (10,30) passes
            // this test if it lies on a line.
            if (x == warehouseExtents.minX || x == warehouseExtents.maxX)
            {
                if (y >= warehouseExtents.minY && y <= warehouseExtents.maxY)
                {
                    return false;
                }
            }

            if (y == warehouseExtents.minY || y == warehouseExtents.maxY)
            {
                if (x >= warehouseExtents.minX && x <= warehouseExtents.maxX)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

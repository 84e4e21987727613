/*
 * Tests whether a column or row lies on the cluster grid, whose lines fall every blockWidth + 1
 * columns and blockHeight + 1 rows from the warehouse extents.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ClusterMetric : AiBuildingPlacementEvaluationMetric
    {
        public int blockWidth = 9;
        public int blockHeight = 9;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnVerticalClusterLine(int x, BuildingExtents warehouseExtents)
        {
            return ClusterLineCheck(x, warehouseExtents.minX, warehouseExtents.maxX, blockWidth);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnHorizontalClusterLine(int y, BuildingExtents warehouseExtents)
        {
            return ClusterLineCheck(y, warehouseExtents.minY, warehouseExtents.maxY, blockHeight);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsOnAnyClusterLine(int x, int y, BuildingExtents warehouseExtents)
        {
            return IsOnVerticalClusterLine(x, warehouseExtents) ||
                   IsOnHorizontalClusterLine(y, warehouseExtents);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ClusterLineCheck(int i, int min, int max, int length)
        {
            // Positions up to min are measured from min, all others from max. With min 10, max 14
            // and length 9, x = 0 and x = 24 are 10 away, so they are on a line; x = 12 is 2 from
            // max, so it is not.
            return Mathf.Abs(i - (i <= min ? min : max)) % (length + 1) == 0;
        }
    }
}

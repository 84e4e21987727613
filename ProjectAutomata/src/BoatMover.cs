/*
 * Builds a boat's waypoint path from the mover's tile path, using pooled lists for each PathHelper
 * step and copying the final points into waypointPath.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class BoatMover : WaypointMover
    {
        /// <summary>
        /// Boats follow a simplified tile path with a turning waypoint added at corners;
        /// orientations come from the path itself.
        /// </summary>
        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath) {
            List<int> simplifiedPath = ListPool<int>.Get();
            PathHelper.OptimizePath(tilePath, simplifiedPath);
            List<Vector3> unOptimizedPath = ListPool<Vector3>.Get();
            PathHelper.Worldspace(simplifiedPath, unOptimizedPath);
            PathHelper.InsertTurningWaypoint(unOptimizedPath, 0.5f);
            // No orientation list is passed because orientations are computed afterwards from the
            // merged points.
            PathHelper.MergeClumps(unOptimizedPath, null, 0.01f, 1f);

            for (int i = 0; i < unOptimizedPath.Count; i++) {
                // The default rotation is a placeholder that ComputeOrientations replaces.
                waypointPath.Add(unOptimizedPath[i], default(Quaternion));
            }
            waypointPath.ComputeOrientations(false);

            // The pooled lists are returned only after their points have been copied into
            // waypointPath.
            ListPool<Vector3>.Return(unOptimizedPath);
            ListPool<int>.Return(simplifiedPath);
        }
    }
}

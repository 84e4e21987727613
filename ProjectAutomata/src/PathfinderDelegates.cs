using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    // Input args: (all these arguments are INDICES of the WorldData's OneDSpace)
    /// <summary> from index -- The tile index from which the search "arrived" to. ex: When you 
    /// arrive coming from A to B, this value would be the index of A. </summary>
    /// <summary> to index -- The tile index of "this tile". ex: When you arrive from A to B, this 
    /// value would be the index of B. Can be used to index arrays of the same size of the graph.</summary>
    /// <summary> approachedFrom index -- The tile index from which the agent has approached here. ex: 
    /// When you arrive from A to B and continue to C, this value would be the index of B. </summary>
    /// <returns> The extra cost of arriving to an index.</returns>
    public delegate int PathfinderAdditionalCostFunc(int from, int to, int approachedFrom, AStarOpenListNode node);

    /// <summary>
    /// Turns a tile path into processed Vector3 points written into a caller-owned list.
    /// </summary>
    public delegate void PathPostProcessDelegate(List<int> path, List<Vector3> processed);
    
    // for their first 2 parameters, look at Pathfinder.SetBoundingBoxInWaypointUnits 
    public delegate int PathfinderHeuristics(int originX, int originY, int targetX, int targetY);
}

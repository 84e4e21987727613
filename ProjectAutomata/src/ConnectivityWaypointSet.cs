/*
 * Holds waypoint lists keyed by start and end direction. GetWaypoints returns the first set whose
 * two directions both match, or null when none does. The component destroys itself in Start.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{

public class ConnectivityWaypointSet : MonoBehaviour
{
    [Header("Debugging")]
    [SerializeField]
    private Direction startDirDebug;
    [SerializeField]
    private Direction endDirDebug;
    
    [Header("Mirroring")]
    [SerializeField]
    private int mirrorSource;
    [SerializeField]
    private int mirrorDestination;
    [ContextMenu("Mirror")]
    private void Mirror()
    {
        // Copies the source set's waypoints in reverse order into the destination set, replacing
        // its array; both indices must lie within pointSets.
        pointSets[mirrorDestination].waypoints = pointSets[mirrorSource].waypoints.Reverse().ToArray();
    }

    public void OnDrawGizmosSelected()
    {
    }

    public WaypointSet[] pointSets = new WaypointSet[0];
    
    [System.Serializable]
    public class WaypointSet
    {
        public Direction startDir;
        public Direction endDir;
        /// <summary>An array of waypoint points</summary>
        public Vector3[] waypoints;
    }

    public System.Collections.Generic.IEnumerable<Vector3> GetWaypoints(Direction startDir, Direction endDir)
    {
        var set = pointSets.Where(p => p.startDir == startDir && p.endDir == endDir).FirstOrDefault();
        if(set == null) return null;
        return set.waypoints;
    }

    public void Start()
    {
        Destroy(this);
    }
}

}

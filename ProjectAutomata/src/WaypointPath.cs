using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Waypoint path used by waypoints movers. Keeps info about waypoint
    /// positions and orientations + bunch of helpers.
    ///
    /// Path is some node based spline (ordered list of waypoints). In some
    /// context can the term keyframe be used instead of waypoint.
    /// </summary>
    [SavegameSpecialSerialized]
    public class WaypointPath {
        [SavegameSerialized]
        private int _count;
        private float _pathLength;

        [SavegameSerialized]
        private List<Waypoint> waypoints = new List<Waypoint>();
        [SavegameSerialized]
        private List<float> segmentLengths = new List<float>();

        private static Quaternion identityQuaternion = Quaternion.identity;
        private static Vector3 vector3Zero = Vector3.zero;

        public int count { get { return _count; } }
        public float pathLength { get { return _pathLength; } }

        /// <summary>
        /// Fills segmentLengths[i] with the distance from waypoint i to i+1 and sums them into the
        /// path length. Paths with fewer than two waypoints are left unchanged.
        /// </summary>
        public void Precompute() {
            if (_count < 2) {
                return;
            }

            int pathEnd = _count - 1;
            _pathLength = 0f;

            Waypoint last = waypoints[0];
            for (int i = 0; i < pathEnd; i++) {
                Waypoint current = waypoints[i + 1];
                float dist = (current.position - last.position).magnitude;
                segmentLengths[i] = dist;
                _pathLength += dist;
                last = current;
            }
        }

        /// <summary>
        /// If there are waypoints with unset orientations they can be set easily by this method.
        /// Note that this function can alter orientation values of those waypoints that already had
        /// set orientation set to something different than default.
        /// </summary>
        public void ComputeOrientations(
            bool onlyDefaultQuaternions = false,
            bool ignoreY = false
        ) {
            int c = count;

            if (c < 2) {
                return;
            }

            int pathEnd = c - 1;

            Waypoint last = waypoints[0];

            for (int i = 0; i < pathEnd; i++) {

                if (onlyDefaultQuaternions) {
                    // With onlyDefaultQuaternions set, a waypoint is skipped unless its angle to the
                    // all-zero quaternion is under 1 degree.
                    if (Quaternion.Angle(waypoints[i].orientation, new Quaternion()) >= 1) {
                        last = waypoints[i + 1];
                        continue;
                    }
                }

                Waypoint next = waypoints[i + 1];

                Vector3 forward = (next.position - last.position).normalized;

                if (ignoreY) {
                    // Flattening the direction keeps the vehicle upright on slopes. A purely
                    // vertical segment gives a zero forward vector.
                    forward.y = 0;
                }

                last.orientation = Quaternion.LookRotation(forward, Vector3.up);
                waypoints[i] = last;
                last = next;
            }
        }

        /// <summary>
        /// Adds waypoint at the end
        /// </summary>
        public void Add(Vector3 position, Quaternion orientation = new Quaternion()) {
            waypoints.Add(new Waypoint(position, orientation));
            // Placeholder length, valid only after Precompute runs.
            segmentLengths.Add(0);
            _count++;
        }

        public void GetWaypoint(int waypointIndex, out Vector3 position, out Quaternion orientation) {
            Waypoint waypoint = waypoints[waypointIndex];
            position = waypoint.position;
            orientation = waypoint.orientation;
        }

        public void SetWaypoint(int waypointIndex, Vector3 position, Quaternion orientation) {

        }

        public float GetSegmentLength(int waypointIndex) {
            return segmentLengths[waypointIndex];
        }

        /// <summary>
        /// Read information about current waypoint and its successor.
        /// Returns true when successor exist otherwise false.
        /// </summary>
        public bool ReadSegmentInfo(int waypointIndex,
            out Vector3 waypoint, out Vector3 nextWaypoint,
            out Quaternion waypointOrientation, out Quaternion nextWaypointOrientation,
            out float segmentLength
        ) {
            waypoint = nextWaypoint = vector3Zero;
            waypointOrientation = nextWaypointOrientation = identityQuaternion;
            segmentLength = 0f;

            // A successor must exist. For the last index or beyond, the method returns false with
            // zero or identity outputs.
            if (_count <= waypointIndex + 1) {
                return false;
            }

            Waypoint firstWaypointData = waypoints[waypointIndex];
            Waypoint secondWaypointData = waypoints[waypointIndex + 1];
            waypoint = firstWaypointData.position;
            waypointOrientation = firstWaypointData.orientation;

            nextWaypoint = secondWaypointData.position;
            nextWaypointOrientation = secondWaypointData.orientation;

            segmentLength = segmentLengths[waypointIndex];

            return true;
        }

        /// <summary>
        /// Resets the path so the pool can reuse it. _pathLength is not reset here.
        /// </summary>
        public void Clear() {
            waypoints.Clear();
            segmentLengths.Clear();
            _count = 0;
        }

        /// <summary>
        /// Debug path when using gizmos
        /// </summary>
        public void DebugDrawGizmos() {

            for (int i = 0; i < count - 1; i++) {
                Vector3 where;
                Quaternion orientation;
                GetWaypoint(i, out where, out orientation);
                Vector3 nextWhere;
                Quaternion nextOrientation;
                GetWaypoint(i+1, out nextWhere, out nextOrientation);
                Gizmos.DrawLine(where, nextWhere);
                GizmosEx.Arrow(where, orientation * Vector3.forward, 0.25f, 20);
            }
        }

        [SavegameSpecialSerialized]
        private struct Waypoint : ISavegameSerializable {
            public Vector3 position;
            public Quaternion orientation;

            public Waypoint(Vector3 position, Quaternion orientation) {
                this.position = position;
                this.orientation = orientation;
            }

            public void Serialize(BinaryWriter writer) {
                Serializer.SerializeVector3(writer, position);
                Serializer.SerializeQuaternion(writer, orientation);
            }

            public void Deserialize(BinaryReader reader) {
                position = (Vector3) Serializer.DeserializeVector3(reader);
                orientation = (Quaternion) Serializer.DeserializeQuaternion(reader);
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// One animated route line of the transport visualisation: from the origin building's leaving
    /// path along the road tiles into the destination's parking path, shifted sideways by offset
    /// so parallel routes stay apart.
    /// </summary>
    public class TransportLine : MonoBehaviour
    {
        public LineRenderer lineRenderer;
        public float lineHeight = 0.5f;
        public Color incomingColor = Color.white;
        public Color outgoingColor = Color.white;

        /// <summary>
        /// The tile list the line was built from; the same list the connection hands out.
        /// </summary>
        public List<int> path { get; private set; }

        public float offset { get; private set; }

        private int _builtTileCount;

        /// <summary>
        /// A null path clears the line. pathForward false means the tiles run from the destination
        /// to the origin.
        /// </summary>
        public void Reset(List<int> path, float offset, List<Vector3> additionalDestinationPath, List<Vector3> additionalOriginPath, bool isIncoming, bool pathForward)
        {
            this.path = path;
            this.offset = offset;
            _builtTileCount = path?.Count ?? 0;

            if (path == null)
            {
                lineRenderer.positionCount = 0;
                return;
            }

            var points = new List<Vector3>();
            if (additionalOriginPath != null)
            {
                points.AddRange(additionalOriginPath);
            }
            for (int i = 0; i < path.Count; i++)
            {
                points.Add(World.Pos(path[pathForward ? i : path.Count - 1 - i]));
            }
            if (additionalDestinationPath != null)
            {
                points.AddRange(additionalDestinationPath);
            }

            lineRenderer.positionCount = points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                // Each point moves to the right of the local travel direction.
                Vector3 direction = points[Mathf.Min(i + 1, points.Count - 1)] - points[Mathf.Max(i - 1, 0)];
                direction.y = 0f;
                direction.Normalize();
                Vector3 side = new Vector3(direction.z, 0f, -direction.x);
                lineRenderer.SetPosition(i, points[i] + side * offset + Vector3.up * lineHeight);
            }

            Color color = isIncoming ? incomingColor : outgoingColor;
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
        }

        /// <summary>
        /// True when the path list changed length since the line was built, as it does when the
        /// route is found again in place.
        /// </summary>
        public bool NeedsRebuild()
        {
            return path != null && path.Count != _builtTileCount;
        }
    }
}

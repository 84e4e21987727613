/*
 * Holds one plotted series of a UIGraph. It converts data points to local pixels through the
 * owning graph, stores them in its UILineRenderer and hit-tests its segments. Initialize must run
 * before DrawData, which uses the graph reference it sets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class UIGraphLine : MonoBehaviour
    {
        public float opacity = 0.7f;

        public Color color
        {
            get {
                return _line.color;
            }
        }

        public Vector2[] positions
        {
            get {
                return _line.positions;
            }
            set {
                _line.positions = value;
            }
        }

        RectTransform _rectTransform;
        UILineRenderer _line;
        UIGraph _graph;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _line = GetComponent<UILineRenderer>();
        }

        public void Initialize(UIGraph graph, RectTransform parent, Color color, float thickness)
        {
            _rectTransform.SetParent( parent, false );
            // The series' alpha always comes from opacity; the alpha of the passed color is
            // dropped.
            _line.color = new Color(color.r, color.g, color.b, opacity);
            _line.thickness = thickness;
            _graph = graph;
        }

        public void DrawData(List<Vector2> points, Color color, bool padData = true)
        {
            // With padData, two extra slots hold flat extensions to the horizontal edges. points
            // must then be non-empty, because its first and last entries are read.
            _line.positions = new Vector2[points.Count + (padData ? 2 : 0)];

            int index = 0;
            foreach(var dataPoint in points) {
                _line.positions[ index + (padData ? 1 : 0) ] = _graph.TransformPoint( dataPoint );
                ++index;
            }

            if (padData) {
                // Example: points (10,5) and (20,8) over horizontalRange 0..100 become (0,5),
                // (10,5), (20,8), (100,8) before transforming.
                _line.positions[0] = _graph.TransformPoint( new Vector2(_graph.horizontalRange.minValue, points[0].y) );
                _line.positions[_line.positions.Length-1] = _graph.TransformPoint( new Vector2(_graph.horizontalRange.maxValue, points[points.Count-1].y) );
            }
        }

        public bool HoverLine(Vector2 position, float hoverTolerance, out Vector2 closestPoint)
        {
            for(int i = 0; i < _line.positions.Length - 1; ++i) {
                var s0 = _line.positions[i];
                var s1 = _line.positions[i+1];

                var a = s1 - s0;

                if (a.magnitude <= 0) {
                    continue;
                }

                var lineVector = position - s0;

                // The cross product of the unit vectors gives the sine of their angle. Times the
                // cursor's distance from s0, that is its perpendicular distance to the segment's
                // line.
                float dist = Vector3.Cross(a.normalized, lineVector.normalized).magnitude * lineVector.magnitude;
                float linePos = Vector2.Dot(lineVector, a) / a.sqrMagnitude;

                // linePos must lie in (0,1], so only cursors beside the segment count; the nearer
                // endpoint is returned, not the projected point.
                if (dist < hoverTolerance && linePos <= 1 && linePos > 0) {
                    closestPoint = Vector2.Distance(position, s0) < Vector2.Distance(position, s1) ? s0 : s1;
                    return true;
                }
            }

            closestPoint = Vector2.zero;
            return false;
        }
    }
}

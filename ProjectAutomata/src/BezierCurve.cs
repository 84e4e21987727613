using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Draws one or more quadratic bezier curves with a line renderer and animates arrows along them.
    /// The way this works:
    ///  1) Points get generated between beginning and end each time a curve is shown. These points are used for the arrows and the lineRenderer
    ///  2) The arrows are the children of ArrowParent. They are spread over the points when the curve is shown.
    ///  3) ArrowStep moves every arrow towards its next point, and when it has arrived, moves it along the track to the next point
    /// </summary>
    public class BezierCurve : MonoBehaviour
    {
        public LineRenderer LineRenderer;
        public GameObject ArrowParent;

        public int Samples;
        public float Height = 15;
        public float LineWidth;

        /// <summary>
        /// Used for the arrow animation.
        /// </summary>
        private readonly List<int> _arrowIndex = new List<int>();
        /// <summary>
        /// Every sampled point of all curve segments in order. The arrows treat this list as one
        /// looping track.
        /// </summary>
        private List<Vector3> _points = new List<Vector3>();
        private readonly List<Transform> _arrows = new List<Transform>();

        private Coroutine _currentRoutine = null;

        void Start()
        {
            HideCurve();
        }

        /// <summary>
        /// An endless loop that calls what we need for the arrows.
        /// </summary>
        IEnumerator ArrowLoop()
        {
            while (true)
            {
                ArrowStep();
                yield return 0;
            }
        }

        public void ShowCurve(Vector3 from, Vector3 to)
        {
            LineRenderer.enabled = true;

            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            var center = Vector3.Lerp(from, to, 0.5f);
            center += Vector3.up * Height;

            _points.Clear();
            MakePoints(from, center, to, _points);
            SetLineRenderer(_points);

            // generate the arrows
            InitializeArrows();

            ArrowParent.SetActive(true);
            _currentRoutine = StartCoroutine(ArrowLoop());
        }

        public void ShowMultipleCurve(List<Vector3> places)
        {
            // One curve needs at least two places. With fewer, the curve is hidden.
            if (places.Count <= 1)
            {
                HideCurve();
                return;
            }

            LineRenderer.enabled = true;

            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            _points.Clear();

            // Each pair of neighbouring places gets its own arched segment, made of Samples
            // points. Shared end points appear twice.
            for (int i = 0; i < places.Count - 1; i++)
            {
                var from = places[i];
                var to = places[i + 1];

                var center = Vector3.Lerp(from, to, 0.5f);
                center += Vector3.up * Height;

                MakePoints(from, center, to, _points);
            }
            SetLineRenderer(_points);

            // generate the arrows
            InitializeArrows();

            ArrowParent.SetActive(true);
            _currentRoutine = StartCoroutine(ArrowLoop());
        }

        public void HideCurve()
        {
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            ArrowParent.SetActive(false);
            LineRenderer.enabled = false;
        }

        /// <summary>
        /// controller function.
        /// </summary>
        void ArrowStep()
        {
            for (int i = 0; i < _arrows.Count; i++)
            {
                // An arrow within 0.1 units of its target moves on to the next target. The index
                // wraps around the end of the track.
                if (Vector3.Distance(_arrows[i].position, _points[_arrowIndex[i]]) < 0.1f)
                {
                    _arrowIndex[i] = (_arrowIndex[i] + 1) % _points.Count;
                }

                // to make animation loop faster, we just update the starting position to the first point if it catches back up
                if (_arrowIndex[i] == 0)
                {
                    _arrows[i].position = _points[0];
                    _arrowIndex[i]++;
                }

                // Arrows travel at 5 units per second in scaled time, so they stop when the game
                // is paused.
                _arrows[i].position = Vector3.MoveTowards(_arrows[i].position, _points[_arrowIndex[i]], 5f * Time.deltaTime);

                // arrows rotate to look in the origin of the bezier curve
                var q = _arrows[i].position - _points[_arrowIndex[i]];
                // LookRotation needs a direction that is not zero, so the rotation is skipped when
                // the arrow sits on its target.
                if (q != Vector3.zero)
                {
                    var t = Quaternion.LookRotation(q);
                    _arrows[i].rotation = Quaternion.Lerp(_arrows[i].rotation, t, 0.1f);
                }
            }
        }

        /// <summary>
        /// Bezier Curve generator. Splits up the resultant bezier curve points depending on
        /// how many samples we want to do.
        /// </summary>
        void MakePoints(Vector3 from, Vector3 center, Vector3 to, List<Vector3> lst)
        {
            // Samples must be at least 2. With 1, k is infinite and GetPoint clamps t. With 5, t
            // goes 0, .25, .5, .75, 1.
            var k = 1f / (Samples - 1);
            var accum = 0f;

            for (int i = 0; i < Samples; i++)
            {
                var t = GetPoint(from, center, to, accum);
                accum += k;
                lst.Add(t);
            }
        }

        /// <summary>
        /// Attaches the found points to the line renderer.
        /// </summary>
        void SetLineRenderer(List<Vector3> allPoints)
        {
            if (LineRenderer != null)
            {
                LineRenderer.SetVertexCount(allPoints.Count);
                LineRenderer.SetPositions(allPoints.ToArray());
                LineRenderer.SetWidth(LineWidth, LineWidth);
            }
        }

        /// <summary>
        /// Collects every child object of ArrowParent and places them at
        /// a spaced interval on the points, each rotated towards the following point.
        /// </summary>
        void InitializeArrows()
        {
            _arrowIndex.Clear();
            _arrows.Clear();

            var accum = 0;
            // This is integer spacing. ArrowParent needs at least one child, otherwise the
            // division fails. With 40 points and 3 arrows, the arrows start at 0, 13 and 26.
            var dist = _points.Count / ArrowParent.transform.childCount;

            for (int i = 0; i < ArrowParent.transform.childCount; i++)
            {
                _arrows.Add(ArrowParent.transform.GetChild(i));

                _arrowIndex.Add(accum);

                _arrows[i].position = _points[accum];
                // Reads the point at accum + 1, so no arrow may start on the last point.
                _arrows[i].rotation = Quaternion.LookRotation(_points[accum + 1] - _arrows[i].position);

                accum += dist;
                accum %= _points.Count;
            }
        }

        /// <summary>
        /// Lerp between 3 points.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            // Quadratic Bezier (1-t)^2*p0 + 2(1-t)t*p1 + t^2*p2. With t = 0.5 it gives 0.25*p0 +
            // 0.5*p1 + 0.25*p2.
            t = Mathf.Clamp01(t);
            var oneMinusT = 1f - t;
            return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
        }

        /// <summary>
        /// The line tangent at a given t position.
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
        }

        /// <summary>
        /// The velocity at a given t position, in world space.
        /// </summary>
        public Vector3 GetVelocity(Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // Subtracting transform.position turns the transformed point back into a direction.
            return transform.TransformPoint(GetFirstDerivative(p1, p2, p3, t)) - transform.position;
        }
    }
}

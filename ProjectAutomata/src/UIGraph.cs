/*
 * Plots data series as UI lines over a grid inside this RectTransform. Awake adds a segment-mode
 * renderer for the grid and a wider translucent highlight line, then draws the grid. Grid
 * generators supply lines in data units, TransformPoint maps them to local pixels, and optional
 * labelers place text. Each DrawData call spawns a UIGraphLine and stores it under a new GUID
 * string, which is returned for ClearData and HoverLine. The highlight line copies the positions
 * of whichever series is hovered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class UIGraph : MonoBehaviour
    {
        public enum DataDisplayType { Lines, Bars };
        public enum GridLinesType { Horizontal, Vertical }

        public RangedFloat verticalRange;
        public RangedFloat horizontalRange;

        public UIGraphLinesGenerator _verticalLinesGenerator;
        public UIGraphLinesGenerator _horizontalLinesGenerator;

        public Color gridColor;
        public float gridLineThickness;
        public float dataLineThickness;
        public float hoverTolerance = 10f;
        public bool drawGridLines = true;

        public UIGraphLabeler horizontalLabels;
        public UIGraphLabeler verticalLabels;

        public UIGraphLine linePrefab;

        UILineRenderer _gridLines;

        RectTransform _rectTransform;
        Dictionary<string, UIGraphLine> _lineDrawers = new Dictionary<string, UIGraphLine>();

        /// <summary>
        /// Empty means no series is highlighted.
        /// </summary>
        string _hoverLineId = "";
        UIGraphLine _hoverLine;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();

            _gridLines = gameObject.AddComponent<UILineRenderer>();

            _gridLines.color = gridColor;
            _gridLines.thickness = gridLineThickness;
            // SEGMENTS mode reads positions as start/end pairs, which is why RegenerateGridLines
            // appends two points per grid line.
            _gridLines.mode = UILineRenderer.Mode.SEGMENTS;

            // Created before DrawGraph and before any clearing, because ClearAllData and both
            // HoverLine methods write its positions.
            _hoverLine = CreateLine(new Color(1, 1, 1, 0.5f), dataLineThickness + 2);

            DrawGraph();
        }

        public void InitializeGraph()
        {
            ClearAllData();
            DrawGraph();
        }

        void DrawGraph()
        {
            List<Vector2> gridLines = ListPool<Vector2>.Get();

            // Vertical lines step along x, so the horizontal labeler labels them; horizontal lines
            // get the vertical labeler.
            RegenerateGridLines(_verticalLinesGenerator, GridLinesType.Vertical, horizontalLabels, gridLines);
            RegenerateGridLines(_horizontalLinesGenerator, GridLinesType.Horizontal, verticalLabels, gridLines);

            // With grid lines off, the list stays empty and the renderer's positions are left as
            // they were.
            if (drawGridLines) {
                _gridLines.positions = gridLines.ToArray();
            }

            ListPool<Vector2>.Return(gridLines);
        }

        void RegenerateGridLines(UIGraphLinesGenerator gen, GridLinesType dir, UIGraphLabeler labels, List<Vector2> lines)
        {
            if (labels != null) {
                labels.Clear();
            }

            foreach(var info in gen.GetGridLines(verticalRange, horizontalRange, dir)) {
                var line = TransformPoint(info.position);
                // Each line starts at the generator's position and runs to the far edge:
                // horizontal lines to horizontalRange.maxValue, vertical lines to
                // verticalRange.maxValue.
                var lineEnd = TransformPoint(dir == GridLinesType.Horizontal ? new Vector2(horizontalRange.maxValue, info.position.y) : new Vector2(info.position.x, verticalRange.maxValue));

                if (labels != null) {
                    labels.CreateLabel(info.index, info.value, line, lineEnd, _rectTransform);
                }

                if (drawGridLines) {
                    lines.Add(line);
                    lines.Add(lineEnd);
                }
            }
        }

        /// <summary>
        /// padData extends the series flat to both horizontal edges; hovered also copies its
        /// positions into the highlight line.
        /// </summary>
        public string DrawData(List<Vector2> points, Color color, bool padData = true, bool hovered = false)
        {
            UIGraphLine drawer = CreateLine(color, dataLineThickness);
            drawer.DrawData(points, color, padData);

            string id = Guid.NewGuid().ToString();

            _lineDrawers.Add(id, drawer);

            if (hovered) {
                _hoverLineId = id;
                _hoverLine.positions = drawer.positions;
            }

            return id;
        }

        public void ClearAllData()
        {
            foreach(var drawer in _lineDrawers) {
                if (drawer.Value && drawer.Value.gameObject) {
                    Destroy( drawer.Value.gameObject );
                }
            }

            _hoverLineId = "";
            _hoverLine.positions = null;

            _lineDrawers.Clear();
        }

        public void ClearData(string lineId)
        {
            // Unknown ids are ignored, and the highlight line is left as it is.
            if (!_lineDrawers.ContainsKey(lineId)) {
                return;
            }

            Destroy( _lineDrawers[ lineId ].gameObject );
            _lineDrawers.Remove( lineId );
        }

        UIGraphLine CreateLine(Color color, float thickness)
        {
            UIGraphLine go = Instantiate( linePrefab ).GetComponent<UIGraphLine>();
            go.Initialize( this, _rectTransform, color, thickness );
            return go;
        }

        /// <summary>
        /// Maps data units to local pixels measured from the rect's origin. InverseLerp clamps, so
        /// values outside the ranges pin to the edges. Example: horizontalRange 0..100 and width
        /// 400 turn x=25 into 0.25*400=100.
        /// </summary>
        public Vector2 TransformPoint(Vector2 dataPoint)
        {
            return new Vector2(Mathf.InverseLerp( horizontalRange.minValue, horizontalRange.maxValue, dataPoint.x ) * _rectTransform.rect.width,
                               Mathf.InverseLerp( verticalRange.minValue, verticalRange.maxValue, dataPoint.y ) * _rectTransform.rect.height);
        }

        /// <summary>
        /// Inverse of TransformPoint. Lerp also clamps, so pixels beyond the rect map to the range
        /// limits.
        /// </summary>
        public Vector2 InverseTransformPoint(Vector2 linePoint)
        {
            return new Vector2(Mathf.Lerp( horizontalRange.minValue,  horizontalRange.maxValue, linePoint.x / _rectTransform.rect.width ),
                               Mathf.Lerp( verticalRange.minValue, verticalRange.maxValue, linePoint.y / _rectTransform.rect.height ));
        }

        public void HoverLine(string id)
        {
            if (string.IsNullOrEmpty(id)) {
                return;
            }

            // An id with no series still becomes current but leaves the highlight empty.
            _hoverLineId = id;

            UIGraphLine line;
            if (_lineDrawers.TryGetValue(id, out line)) {
                _hoverLine.positions = line.positions;
            } else {
                _hoverLine.positions = null;
            }
        }

        /// <returns>Line id or empty if none was found</returns>
        public string HoverLine(Vector2 position, out Vector2 closestPoint, out Color color)
        {
            closestPoint = Vector2.zero;
            bool foundLine = false;

            // position is in the same local pixel space as TransformPoint output. The first series
            // in dictionary order with a segment within hoverTolerance wins.
            foreach(var item in  _lineDrawers) {
                if (item.Value == null) {
                    continue;
                }

                if (!item.Value.HoverLine(position, hoverTolerance, out closestPoint)) {
                    continue;
                }

                foundLine = true;
                // The series reports a vertex in pixels, so it is mapped back to data units for
                // the caller.
                closestPoint = InverseTransformPoint( closestPoint );
                color = item.Value.color;

                if (_hoverLineId != item.Key) {
                    // One sibling index before the hovered line, the highlight is drawn underneath
                    // it.
                    _hoverLine.transform.SetSiblingIndex( Mathf.Max(item.Value.transform.GetSiblingIndex() - 1, 0) );
                    _hoverLine.positions = item.Value.positions;
                    _hoverLineId = item.Key;
                }

                return item.Key;
            }

            if (!foundLine) {
                _hoverLine.positions = null;
                _hoverLineId = "";
            }

            // When no series is within tolerance, the caller gets white and an empty id, and the
            // highlight has already been cleared.
            color = Color.white;
            return "";
        }
    }
}

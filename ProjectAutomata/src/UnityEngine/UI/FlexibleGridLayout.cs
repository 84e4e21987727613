/*
 * Lays children out on a grid with at most maxColumnCount columns, filling rows from left to
 * right, with every cell the same fixed size. Column count is the smaller of the child count and
 * the maximum; row count is the number of rows needed for all children. The horizontal input pass
 * sizes the group to exactly fit those columns, and the vertical pass does the same for the rows
 * but clamps the height to heightMinMax. When the layout is applied, the horizontal pass anchors
 * each child and sets its size, and the vertical pass places each child in its cell.
 */
using System.Linq;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    // Arranges a fixed column count of due to total column count.
    // Resizes cell size to adjust the column count.
    public class FlexibleGridLayout : LayoutGroup
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field names.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_CellSize")] private Vector2 _cellSize = new Vector2(100, 100);
        [SerializeField, FormerlySerializedAs("m_Spacing")] private Vector2 _spacing = Vector2.zero;

        [FormerlySerializedAs("maxColumnCount"), SerializeField]
        private int _maxColumnCount = 3;

        [FormerlySerializedAs("heightMinMax"), SerializeField]
        private Vector2 _heightMinMax = new Vector2(0, float.PositiveInfinity);

        private int columnCount
        {
            get
            {
                return Mathf.Min(rectChildren.Count, maxColumnCount);
            }
        }


        private int rowCount
        {
            get
            {
                // The small subtraction keeps a float result that should be whole from rounding
                // up. Example: 7 children in 3 columns gives ceil(2.332) = 3 rows, while 6
                // children give ceil(1.999) = 2.
                return Mathf.CeilToInt(rectChildren.Count / (float) columnCount - 0.001f);
            }
        }


        public Vector2 cellSize { get { return _cellSize; } set { SetProperty(ref _cellSize, value); } }
        /// <summary>
        /// Setting a value approximately equal to the current one does not mark the layout dirty.
        /// </summary>
        public float cellWidth { get { return _cellSize.x; } set { if (!Mathf.Approximately(_cellSize.x, value)) { _cellSize.x = value;  SetDirty(); } } }
        public float cellHeight { get { return _cellSize.y; } set { if (!Mathf.Approximately(_cellSize.y, value)) { _cellSize.y = value;  SetDirty(); } } }
        public Vector2 spacing { get { return _spacing; } set { SetProperty(ref _spacing, value); } }

        public int maxColumnCount { get { return _maxColumnCount; } set { SetProperty(ref _maxColumnCount, value); } }
        public Vector2 heightMinMax { get { return _heightMinMax; } set { SetProperty(ref _heightMinMax, value); } }

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call rebuilds rectChildren, which both this pass and the vertical pass rely
            // on.
            base.CalculateLayoutInputHorizontal();
            // Example: cell width 100, spacing 10, 3 columns and no padding give 3 * 110 - 10 =
            // 320. Minimum and preferred width are both this value, and width is not clamped.
            float width = padding.horizontal + (cellSize.x + spacing.x) * columnCount - spacing.x;
            SetLayoutInputForAxis(width, width, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            float height = padding.vertical + (cellSize.y + spacing.y) * rowCount - spacing.y;
            // Only height has limits; content past the maximum is not hidden or scrolled here.
            height = Mathf.Clamp(height, heightMinMax.x, heightMinMax.y);
            SetLayoutInputForAxis(height, height, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            // Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
            // and only vertical values when invoked for the vertical axis.
            // However, this layout controller is special. In order to ensure children adjust to their predefined cell
            // sizes, the layout controller always controls all axes.

            // Alco set child Rect Transform position and size, because LayoutUtility might use their size to calculate their
            // preferred size.
            if (axis == 0)
            {
                foreach (var rect in rectChildren)
                {
                    var driven = DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.AnchorMinX
                                 | DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMaxX
                                 | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.SizeDeltaX
                                 | DrivenTransformProperties.SizeDeltaY;

                    m_Tracker.Add(this, rect, driven);
                    // Anchors go to the parent's top-left corner, and each child takes the fixed
                    // cell size.
                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }
                return;
            }

            // Raised to at least 1 so the block size used for alignment never has negative spacing
            // terms.
            int columnCount = Mathf.Max(this.columnCount, 1);
            int rowCount = Mathf.Max(this.rowCount, 1);

            var size = new Vector2(columnCount * cellSize.x + (columnCount - 1) * spacing.x, rowCount * cellSize.y + (rowCount - 1) * spacing.y);
            // GetStartOffset uses the group's child alignment to position the whole block inside
            // the rect.
            var startOffset = new Vector2(GetStartOffset(0, size.x), GetStartOffset(1, size.y));

            for (int i = 0; i < rectChildren.Count; i++)
            {
                var rect = rectChildren[i];

                // Example: with 3 columns, child 4 lands in column 1, row 1.
                int columnIndex = i % this.columnCount; 
                int rowIndex = i / this.columnCount; 
                
                SetChildAlongAxis(rect, 0, startOffset.x + (cellSize[0] + spacing[0]) * columnIndex, cellSize[0]);
                SetChildAlongAxis(rect, 1, startOffset.y + (cellSize[1] + spacing[1]) * rowIndex, cellSize[1]);
            }
        }
    }
}

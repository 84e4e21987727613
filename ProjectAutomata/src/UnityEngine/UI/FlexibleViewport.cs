/*
 * Sizes a single child to its preferred size, clamped to widthMinMax and heightMinMax, and reports
 * that size plus padding as this object's own layout size. Only the first child is read; any
 * others get no layout. The input passes report the size, and the layout passes place the child at
 * the left and top padding.
 */
using UnityEngine;

namespace UnityEngine.UI
{
    // Viewport with a single child.
    // Resizes this child according to its own size and the size of parent.
    public class FlexibleViewport : LayoutGroup
    {
        public Vector2 widthMinMax = new Vector2(0, float.PositiveInfinity);
        public Vector2 heightMinMax = new Vector2(0, float.PositiveInfinity);

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call rebuilds rectChildren before the first child is read.
            base.CalculateLayoutInputHorizontal();
            CalculateLayoutInputAlongAxis(0, widthMinMax, padding.horizontal);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateLayoutInputAlongAxis(1, heightMinMax, padding.vertical);
        }

        private void CalculateLayoutInputAlongAxis(int axis, Vector2 minMax, int padding)
        {
            // See comments in GridLayoutGroup.SetCellsAlongAxis() for special case explanation.

            float totalMin = LayoutUtility.GetPreferredSize(rectChildren[0], axis);
            // Padding is added after clamping, so the limits apply to the child alone. Example:
            // preferred width 500, limits 0 to 300 and horizontal padding 20 give 320.
            totalMin = padding + Mathf.Clamp(totalMin, minMax.x, minMax.y);
            SetLayoutInputForAxis(totalMin, totalMin, -1, axis);
        }

        public override void SetLayoutHorizontal()
        {
            SetLayoutAlongAxis(0, padding.left);
        }

        public override void SetLayoutVertical()
        {
            SetLayoutAlongAxis(1, padding.top);
        }

        private void SetLayoutAlongAxis(int axis, float offset)
        {
            var child = rectChildren[0];

            // Size is not in this set; SetChildAlongAxis below sets it from the clamped preferred
            // size.
            const DrivenTransformProperties driven = DrivenTransformProperties.AnchoredPositionX |
                                                     DrivenTransformProperties.AnchoredPositionY |
                                                     DrivenTransformProperties.AnchorMinX |
                                                     DrivenTransformProperties.AnchorMinY |
                                                     DrivenTransformProperties.AnchorMaxX |
                                                     DrivenTransformProperties.AnchorMaxY;

            m_Tracker.Add(this, child, driven);

            child.anchorMin = child.anchorMax = Vector2.zero;
            
            var limiter = (axis == 0) ? widthMinMax : heightMinMax;
            var size = LayoutUtility.GetPreferredSize(child, axis);
            // Uses the same clamp as the input pass, so the child's size matches what was reported
            // minus padding.
            size = Mathf.Clamp(size, limiter.x, limiter.y);
            
            SetChildAlongAxis(child, axis, offset, size);
        }
    }
}

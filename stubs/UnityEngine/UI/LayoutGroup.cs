// Stand-in for the engine's UI layout (UnityEngine.UI LayoutGroup and its kin, LayoutUtility,
// RectOffset, DrivenRectTransformTracker): a layout group holds its padding, children and computed
// sizes, and places children when its layout methods run; no layout pass runs by itself here.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  /// <summary>What a layout reads of an element: its minimum, preferred and flexible sizes.</summary>
  public interface ILayoutElement {
    float minWidth { get; }
    float preferredWidth { get; }
    float flexibleWidth { get; }
    float minHeight { get; }
    float preferredHeight { get; }
    float flexibleHeight { get; }
    void CalculateLayoutInputHorizontal();
    void CalculateLayoutInputVertical();
  }

  public abstract class LayoutGroup : UIBehaviour, ILayoutElement {
    [SerializeField]
    protected RectOffset m_Padding = new RectOffset();

    /// <summary>Editor bookkeeping of the child properties this layout drives.</summary>
    protected DrivenRectTransformTracker m_Tracker;

    private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
    private Vector2 _totalMinSize;
    private Vector2 _totalPreferredSize;
    private Vector2 _totalFlexibleSize;

    public RectOffset padding {
      get => m_Padding;
      set => SetProperty(ref m_Padding, value);
    }

    /// <summary>The active child rects, gathered by CalculateLayoutInputHorizontal.</summary>
    protected List<RectTransform> rectChildren => _rectChildren;

    protected RectTransform rectTransform => transform as RectTransform;

    public virtual float minWidth => _totalMinSize.x;
    public virtual float preferredWidth => _totalPreferredSize.x;
    public virtual float flexibleWidth => _totalFlexibleSize.x;
    public virtual float minHeight => _totalMinSize.y;
    public virtual float preferredHeight => _totalPreferredSize.y;
    public virtual float flexibleHeight => _totalFlexibleSize.y;

    public virtual void CalculateLayoutInputHorizontal() {
      _rectChildren.Clear();
      foreach (Transform child in rectTransform) {
        if (child is RectTransform rect && child.gameObject.activeInHierarchy) {
          _rectChildren.Add(rect);
        }
      }
      m_Tracker.Clear();
    }

    public abstract void CalculateLayoutInputVertical();

    public abstract void SetLayoutHorizontal();

    public abstract void SetLayoutVertical();

    protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) {
      _totalMinSize[axis] = totalMin;
      _totalPreferredSize[axis] = totalPreferred;
      _totalFlexibleSize[axis] = totalFlexible;
    }

    /// <summary>Where a block of the given size starts inside the padding (children align upper left).</summary>
    protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding) {
      return axis == 0 ? padding.left : padding.top;
    }

    /// <summary>Places the child at pos from the left (axis 0) or top (axis 1) edge with the given size.</summary>
    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) {
      if (rect == null) {
        return;
      }
      Vector2 anchorMin = rect.anchorMin;
      Vector2 anchorMax = rect.anchorMax;
      anchorMin[axis] = anchorMax[axis] = axis == 0 ? 0 : 1;
      rect.anchorMin = anchorMin;
      rect.anchorMax = anchorMax;
      Vector2 sizeDelta = rect.sizeDelta;
      sizeDelta[axis] = size;
      rect.sizeDelta = sizeDelta;
      Vector2 position = rect.anchoredPosition;
      position[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1 - rect.pivot.y);
      rect.anchoredPosition = position;
    }

    protected void SetProperty<T>(ref T currentValue, T newValue) {
      if (Equals(currentValue, newValue)) {
        return;
      }
      currentValue = newValue;
      SetDirty();
    }

    /// <summary>No layout pass runs here.</summary>
    protected void SetDirty() { }
  }

  /// <summary>Cells of one size; the engine's own placement isn't run here.</summary>
  public class GridLayoutGroup : LayoutGroup {
    [SerializeField]
    protected Vector2 m_CellSize = new Vector2(100, 100);

    public Vector2 cellSize {
      get => m_CellSize;
      set => SetProperty(ref m_CellSize, value);
    }

    public override void CalculateLayoutInputVertical() { }
    public override void SetLayoutHorizontal() { }
    public override void SetLayoutVertical() { }
  }

  /// <summary>Children stacked top to bottom; the engine's own placement isn't run here.</summary>
  public class VerticalLayoutGroup : LayoutGroup {
    public override void CalculateLayoutInputVertical() { }
    public override void SetLayoutHorizontal() { }
    public override void SetLayoutVertical() { }
  }

  public static class LayoutUtility {
    /// <summary>The largest minimum or preferred size that the rect's layout elements give, else 0.</summary>
    public static float GetPreferredSize(RectTransform rect, int axis) {
      float size = 0;
      foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>()) {
        if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled) {
          continue;
        }
        size = Mathf.Max(size, axis == 0 ? element.minWidth : element.minHeight, axis == 0 ? element.preferredWidth : element.preferredHeight);
      }
      return size;
    }
  }
}

namespace UnityEngine {
  [System.Serializable]
  public class RectOffset {
    public RectOffset() { }

    public RectOffset(int left, int right, int top, int bottom) {
      this.left = left;
      this.right = right;
      this.top = top;
      this.bottom = bottom;
    }

    [SerializeField]
    private int m_Left;

    public int left {
      get => m_Left;
      set => m_Left = value;
    }
    [SerializeField]
    private int m_Right;

    public int right {
      get => m_Right;
      set => m_Right = value;
    }
    [SerializeField]
    private int m_Top;

    public int top {
      get => m_Top;
      set => m_Top = value;
    }
    [SerializeField]
    private int m_Bottom;

    public int bottom {
      get => m_Bottom;
      set => m_Bottom = value;
    }
    public int horizontal => left + right;
    public int vertical => top + bottom;
  }

  [System.Flags]
  public enum DrivenTransformProperties {
    None = 0,
    AnchoredPositionX = 1 << 1,
    AnchoredPositionY = 1 << 2,
    AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
    AnchorMinX = 1 << 8,
    AnchorMinY = 1 << 9,
    AnchorMaxX = 1 << 10,
    AnchorMaxY = 1 << 11,
    SizeDeltaX = 1 << 12,
    SizeDeltaY = 1 << 13
  }

  /// <summary>Marks rect properties as driven for the editor's inspector, which doesn't exist here.</summary>
  public struct DrivenRectTransformTracker {
    public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }

    public void Clear() { }
  }
}

// Stand-in for the engine's UnityEngine.Transform: position, rotation and scale of a GameObject in a parent/child
// hierarchy (local values stored, world values computed through the parents).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public enum Space {
    World = 0,
    Self = 1
  }

  public class Transform : Component, IEnumerable {
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new List<Transform>();
    [SerializeField] private Vector3 m_LocalPosition;
    [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
    [SerializeField] private Vector3 m_LocalScale = Vector3.one;

    internal Transform() { }

    public bool hasChanged { get; set; } = true;

    private void Changed() {
      hasChanged = true;
      foreach (Transform child in m_Children) child.Changed();
    }

    internal void CopyFrom(Transform other) {
      m_Parent = other.m_Parent;
      m_Children.AddRange(other.m_Children);
      foreach (Transform child in m_Children) child.m_Parent = this;
      if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(other)] = this;
      m_LocalPosition = other.m_LocalPosition;
      m_LocalRotation = other.m_LocalRotation;
      m_LocalScale = other.m_LocalScale;
    }

    // ---- hierarchy ----

    public Transform parent {
      get => m_Parent;
      // Unlike Unity, setting parent on a RectTransform here logs no warning suggesting SetParent
      // with worldPositionStays false.
      set => SetParent(value, true);
    }

    public Transform root {
      get {
        Transform t = this;
        while (t.m_Parent != null) t = t.m_Parent;
        return t;
      }
    }

    public int childCount => m_Children.Count;
    public Transform GetChild(int index) => m_Children[index];

    public void SetParent(Transform p) => SetParent(p, true);

    /// <summary>Moves under p (null: to the scene root); keeps the world placement when worldPositionStays.</summary>
    public void SetParent(Transform p, bool worldPositionStays) {
      if (p == m_Parent) return;
      for (Transform t = p; t != null; t = t.m_Parent) {
        if (t == this) {
          Debug.LogError("Can't make " + name + " a child of its own descendant.");
          return;
        }
      }
      GameObject go = m_GameObject;
      bool wasActive = go.activeInHierarchy;
      Vector3 worldPosition = position, scale = lossyScale;
      Quaternion worldRotation = rotation;
      SetParentNoNotify(p);
      if (worldPositionStays) {
        Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
        m_LocalScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
        rotation = worldRotation;
        position = worldPosition;
      }
      Changed();
      bool isActive = go.activeInHierarchy;
      if (isActive != wasActive) go.PropagateActivation(isActive);
    }

    private static float Div(float a, float b) => b == 0f ? a : a / b;

    /// <summary>Re-links the hierarchy only: no placement or lifecycle changes.</summary>
    internal void SetParentNoNotify(Transform p) {
      if (m_Parent != null) m_Parent.m_Children.Remove(this);
      else SceneManagement.Scenes.RemoveRoot(m_GameObject);
      m_Parent = p;
      if (p != null) p.m_Children.Add(this);
      else if (!m_GameObject.m_Destroyed) SceneManagement.Scenes.AddRoot(m_GameObject);
    }

    public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : SceneManagement.Scenes.RootIndex(m_GameObject);

    public void SetSiblingIndex(int index) {
      if (m_Parent == null) {
        SceneManagement.Scenes.SetRootIndex(m_GameObject, index);
        return;
      }
      List<Transform> siblings = m_Parent.m_Children;
      siblings.Remove(this);
      siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// <summary>The child called n, or the descendant at a path "a/b/c" below this transform.</summary>
    public Transform Find(string n) {
      Transform current = this;
      foreach (string part in n.Split('/')) {
        if (part.Length == 0) continue;
        Transform next = null;
        foreach (Transform child in current.m_Children) {
          if (child.name == part) {
            next = child;
            break;
          }
        }
        if (next == null) return null;
        current = next;
      }
      return current;
    }

    /// <summary>
    /// Walks a copy of the child list taken at the call, while Unity's enumerator reads the live
    /// children by index as it goes, so adding or removing children during a loop behaves
    /// differently.
    /// </summary>
    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

    // ---- placement ----

    public Vector3 localPosition {
      get => m_LocalPosition;
      set { m_LocalPosition = value; Changed(); }
    }

    public Quaternion localRotation {
      get => m_LocalRotation;
      set { m_LocalRotation = Quaternion.Normalize(value); Changed(); }
    }

    public Vector3 localScale {
      get => m_LocalScale;
      set { m_LocalScale = value; Changed(); }
    }

    public Vector3 localEulerAngles {
      get => m_LocalRotation.eulerAngles;
      set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 position {
      get => m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition) : m_LocalPosition;
      set => localPosition = m_Parent != null ? m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
    }

    public Quaternion rotation {
      get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
      set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
    }

    public Vector3 eulerAngles {
      get => rotation.eulerAngles;
      set => rotation = Quaternion.Euler(value);
    }

    public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

    public Vector3 right {
      get => rotation * Vector3.right;
      set => rotation = Quaternion.FromToRotation(Vector3.right, value);
    }

    public Vector3 up {
      get => rotation * Vector3.up;
      set => rotation = Quaternion.FromToRotation(Vector3.up, value);
    }

    public Vector3 forward {
      get => rotation * Vector3.forward;
      set => rotation = Quaternion.LookRotation(value);
    }

    public Matrix4x4 localToWorldMatrix {
      get {
        Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
        return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
      }
    }

    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
      this.rotation = rotation;
      this.position = position;
    }

    public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
    public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
    public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);
    public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));

    public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

    public void Rotate(Vector3 eulers, Space relativeTo) {
      Quaternion q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
      else rotation = q * rotation;
    }

    public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
    public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

    public void Rotate(Vector3 axis, float angle, Space relativeTo) {
      Quaternion q = Quaternion.AngleAxis(angle, axis);
      if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
      else rotation = q * rotation;
    }

    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

    public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
      Vector3 direction = worldPosition - position;
      if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, worldUp);
    }
  }

  /// <summary>Transform of a UI element: a rectangle placed by anchors (fractions of the parent's rectangle), pivot and size.</summary>
  public sealed class RectTransform : Transform {
    public enum Axis {
      Horizontal = 0,
      Vertical = 1
    }

    [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
    [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
    public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

    /// <summary>Position of the pivot relative to the anchors: kept as the local x and y.</summary>
    public Vector2 anchoredPosition {
      // In Unity, anchoredPosition and localPosition differ unless the anchors' reference point
      // sits on the parent's pivot; this stub always treats them as the same values.
      get => new Vector2(localPosition.x, localPosition.y);
      set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }

    private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

    public Rect rect {
      get {
        Vector2 size = m_SizeDelta + Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin);
        return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
      }
    }

    public Vector2 offsetMin {
      get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
      set {
        Vector2 offset = value - offsetMin;
        m_SizeDelta -= offset;
        anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
      }
    }

    public Vector2 offsetMax {
      get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
      set {
        Vector2 offset = value - offsetMax;
        m_SizeDelta += offset;
        anchoredPosition += Vector2.Scale(offset, m_Pivot);
      }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size) {
      int i = (int)axis;
      Vector2 delta = m_SizeDelta;
      delta[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
      m_SizeDelta = delta;
    }

    public void GetLocalCorners(Vector3[] fourCornersArray) {
      // This stub does not check the array, so a null or short array throws; Unity logs an error
      // and returns instead.
      Rect r = rect;
      fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
      fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
      fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
      fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
    }

    public void GetWorldCorners(Vector3[] fourCornersArray) {
      GetLocalCorners(fourCornersArray);
      Matrix4x4 m = localToWorldMatrix;
      for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
    }
  }
}

// Stand-in for the engine's UnityEngine.Rect, Bounds, Plane, Ray and LayerMask: plain geometry with real math.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
  [Serializable]
  public struct Rect : IEquatable<Rect> {
    private float m_XMin, m_YMin, m_Width, m_Height;

    public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

    public static Rect zero => new Rect(0f, 0f, 0f, 0f);

    public float x { get => m_XMin; set => m_XMin = value; }
    public float y { get => m_YMin; set => m_YMin = value; }
    public float width { get => m_Width; set => m_Width = value; }
    public float height { get => m_Height; set => m_Height = value; }
    public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
    public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
    public Vector2 center {
      get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
      set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
    }
    public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
    public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

    /// <summary>
    /// Unlike Unity, a negative width is normalised here. Unity's xMin returns x as stored and xMax
    /// returns x + width, and this stub does not. For example, with x 5 and width -2, this stub
    /// gives xMin 3 and xMax 5, but Unity gives xMin 5 and xMax 3. So Contains finds points here
    /// that Unity's Rect would not.
    /// </summary>
    public float xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
    public float yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
    public float xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
    public float yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

    public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    public bool Contains(Vector3 point) => Contains((Vector2)point);

    public static bool operator ==(Rect a, Rect b) => a.Equals(b);
    public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
    public bool Equals(Rect other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
    public override bool Equals(object other) => other is Rect r && Equals(r);
    public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
  }

  [Serializable]
  public struct Bounds : IEquatable<Bounds> {
    private Vector3 m_Center;
    private Vector3 m_Extents;

    public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 extents { get => m_Extents; set => m_Extents = value; }
    public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
    public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
    public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

    public void SetMinMax(Vector3 min, Vector3 max) {
      m_Extents = (max - min) * 0.5f;
      m_Center = min + m_Extents;
    }

    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

    public void Encapsulate(Bounds bounds) {
      Encapsulate(bounds.center - bounds.extents);
      Encapsulate(bounds.center + bounds.extents);
    }

    public bool Contains(Vector3 point) {
      Vector3 lo = min, hi = max;
      return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }

    public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
    public static bool operator !=(Bounds a, Bounds b) => !(a == b);
    public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
    public override bool Equals(object other) => other is Bounds b && Equals(b);
    public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
    public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
  }

  [Serializable]
  public struct Ray {
    private Vector3 m_Origin;
    private Vector3 m_Direction;

    public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

    public Vector3 origin { get => m_Origin; set => m_Origin = value; }
    public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
    public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
  }

  [Serializable]
  public struct Plane {
    private Vector3 m_Normal;
    private float m_Distance;

    public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
    public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
    public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }

    public Vector3 normal { get => m_Normal; set => m_Normal = value; }
    public float distance { get => m_Distance; set => m_Distance = value; }

    public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;
    public bool GetSide(Vector3 point) => GetDistanceToPoint(point) > 0f;

    /// <summary>Distance along the ray to the plane; false (with the distance, or 0 when parallel) when it isn't hit in front.</summary>
    public bool Raycast(Ray ray, out float enter) {
      float vdot = Vector3.Dot(ray.direction, m_Normal);
      float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
      if (Math.Abs(vdot) < 1e-6f) {
        enter = 0f;
        return false;
      }
      enter = ndot / vdot;
      return enter > 0f;
    }
  }

  [Serializable]
  public struct LayerMask {
    private static readonly List<string> names = new List<string>(new string[32]) {
      [0] = "Default", [1] = "TransparentFX", [2] = "Ignore Raycast", [4] = "Water", [5] = "UI"
    };

    private int m_Mask;

    public int value { get => m_Mask; set => m_Mask = value; }

    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

    /// <summary>Layer index of a name; the project's own layers are given free indices (8..31) as they are first named.</summary>
    public static int NameToLayer(string layerName) {
      if (string.IsNullOrEmpty(layerName)) return -1;
      lock (names) {
        int index = names.IndexOf(layerName);
        if (index >= 0) return index;
        // Unity never assigns layers this way: a name that is not set in the project's layer
        // settings gives -1 there. Here the first free index from 8 up is claimed instead. For
        // example, an unknown "Enemies" becomes layer 8, and later GetMask calls include its bit.
        for (int i = 8; i < 32; i++) {
          if (names[i] == null) {
            names[i] = layerName;
            return i;
          }
        }
        return -1;
      }
    }

    public static int GetMask(params string[] layerNames) {
      int mask = 0;
      foreach (string name in layerNames) {
        int layer = NameToLayer(name);
        if (layer >= 0) mask |= 1 << layer;
      }
      return mask;
    }
  }
}

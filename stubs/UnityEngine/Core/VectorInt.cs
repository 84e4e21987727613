// Stand-in for the engine's UnityEngine.Vector2Int and Vector3Int: integer grid vectors.
using System;

namespace UnityEngine {
  [Serializable]
  public struct Vector2Int : IEquatable<Vector2Int> {
    /// <summary>
    /// These are public fields here, while Unity's Vector2Int keeps the values in private m_X and
    /// m_Y fields behind x and y properties, so code that reflects over fields sees different names
    /// in the two.
    /// </summary>
    public int x;
    public int y;

    public Vector2Int(int x, int y) { this.x = x; this.y = y; }

    public static Vector2Int zero => new Vector2Int(0, 0);

    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public int sqrMagnitude => x * x + y * y;
    public static float Distance(Vector2Int a, Vector2Int b) => (a - b).magnitude;

    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
    public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.x - b.x, a.y - b.y);
    public static Vector2Int operator *(Vector2Int a, int b) => new Vector2Int(a.x * b, a.y * b);
    public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
    public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);
    public static explicit operator Vector3Int(Vector2Int v) => new Vector3Int(v.x, v.y, 0);

    public bool Equals(Vector2Int other) => x == other.x && y == other.y;
    public override bool Equals(object other) => other is Vector2Int v && Equals(v);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
    public override string ToString() => "(" + x + ", " + y + ")";
  }

  [Serializable]
  public struct Vector3Int : IEquatable<Vector3Int> {
    /// <summary>
    /// These are public fields here, while Unity's Vector3Int keeps the values in private m_X, m_Y
    /// and m_Z fields behind x, y and z properties, so code that reflects over fields sees
    /// different names in the two.
    /// </summary>
    public int x;
    public int y;
    public int z;

    public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
    public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);
    public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);

    public bool Equals(Vector3Int other) => x == other.x && y == other.y && z == other.z;
    public override bool Equals(object other) => other is Vector3Int v && Equals(v);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 4) ^ (z.GetHashCode() >> 4);
    public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
  }
}

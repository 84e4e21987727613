// Stand-in for the Unity.Mathematics package's float2.
using UnityEngine;

namespace Unity.Mathematics {
  /// <summary>
  /// Unlike the float2 in Unity.Mathematics, this stub has no arithmetic operators and no implicit
  /// conversion back to Vector2.
  /// </summary>
  public struct float2 {
    public float x;
    public float y;

    public float2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static implicit operator float2(Vector2 v) {
      return new float2(v.x, v.y);
    }
  }
}

// Stand-in for the Unity.Mathematics package's float3.
using UnityEngine;

namespace Unity.Mathematics {
  /// <summary>
  /// Unlike the float3 in Unity.Mathematics, this stub has no arithmetic operators and no implicit
  /// conversion back to Vector3.
  /// </summary>
  public struct float3 {
    public float x;
    public float y;
    public float z;

    public float3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static implicit operator float3(Vector3 v) {
      return new float3(v.x, v.y, v.z);
    }
  }
}

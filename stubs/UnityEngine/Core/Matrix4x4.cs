// Stand-in for the engine's UnityEngine.Matrix4x4: a 4x4 float matrix (mRC = row R, column C) acting on column vectors.
using System;

namespace UnityEngine {
  [Serializable]
  public struct Matrix4x4 : IEquatable<Matrix4x4> {
    public float m00, m10, m20, m30;
    public float m01, m11, m21, m31;
    public float m02, m12, m22, m32;
    public float m03, m13, m23, m33;

    public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3) {
      m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
      m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
      m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
      m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
    }

    public static Matrix4x4 zero => default(Matrix4x4);
    public static Matrix4x4 identity => new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f));

    public float this[int row, int column] {
      get => this[row + column * 4];
      set => this[row + column * 4] = value;
    }

    public float this[int index] {
      get {
        switch (index) {
          case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
          case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
          case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
          case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
          default: throw new IndexOutOfRangeException("Invalid matrix index!");
        }
      }
      set {
        switch (index) {
          case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
          case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
          case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
          case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
          default: throw new IndexOutOfRangeException("Invalid matrix index!");
        }
      }
    }

    public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
    public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

    public Matrix4x4 inverse => Inverse(this);
    public Quaternion rotation => Quaternion.FromMatrixColumns(GetColumn(0), GetColumn(1), GetColumn(2));
    public Vector3 lossyScale => new Vector3(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);

    public Vector3 MultiplyPoint(Vector3 p) {
      float x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
      float y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
      float z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
      float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
      // Unity always divides by w, so a w of 0 gives infinities or NaN there. Here a w of 0, like
      // a w of 1, leaves x, y and z undivided.
      return w != 0f && w != 1f ? new Vector3(x / w, y / w, z / w) : new Vector3(x, y, z);
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
      m00 * p.x + m01 * p.y + m02 * p.z + m03,
      m10 * p.x + m11 * p.y + m12 * p.z + m13,
      m20 * p.x + m21 * p.y + m22 * p.z + m23);

    public Vector3 MultiplyVector(Vector3 v) => new Vector3(
      m00 * v.x + m01 * v.y + m02 * v.z,
      m10 * v.x + m11 * v.y + m12 * v.z,
      m20 * v.x + m21 * v.y + m22 * v.z);

    /// <summary>Translation * rotation * scale.</summary>
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
      Vector3 r = q * Vector3.right * s.x, u = q * Vector3.up * s.y, f = q * Vector3.forward * s.z;
      return new Matrix4x4(new Vector4(r.x, r.y, r.z, 0f), new Vector4(u.x, u.y, u.z, 0f), new Vector4(f.x, f.y, f.z, 0f), new Vector4(pos.x, pos.y, pos.z, 1f));
    }

    /// <summary>Orthographic projection to clip space -1..1 on all three axes.</summary>
    public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) {
      Matrix4x4 m = identity;
      m.m00 = 2f / (right - left);
      m.m11 = 2f / (top - bottom);
      m.m22 = -2f / (zFar - zNear);
      m.m03 = -(right + left) / (right - left);
      m.m13 = -(top + bottom) / (top - bottom);
      m.m23 = -(zFar + zNear) / (zFar - zNear);
      return m;
    }

    /// <summary>Perspective projection (vertical field of view in degrees) to clip space -1..1.</summary>
    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar) {
      float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
      Matrix4x4 m = zero;
      m.m00 = f / aspect;
      m.m11 = f;
      m.m22 = (zFar + zNear) / (zNear - zFar);
      m.m23 = 2f * zFar * zNear / (zNear - zFar);
      m.m32 = -1f;
      return m;
    }

    /// <summary>General inverse by Gauss-Jordan elimination; zero when the matrix is singular.</summary>
    public static Matrix4x4 Inverse(Matrix4x4 m) {
      double[,] a = new double[4, 8];
      for (int r = 0; r < 4; r++) {
        for (int c = 0; c < 4; c++) a[r, c] = m[r, c];
        a[r, 4 + r] = 1.0;
      }
      for (int col = 0; col < 4; col++) {
        int pivot = col;
        for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
        if (Math.Abs(a[pivot, col]) < 1e-12) return zero;
        if (pivot != col)
          for (int c = 0; c < 8; c++) { double tmp = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = tmp; }
        double div = a[col, col];
        for (int c = 0; c < 8; c++) a[col, c] /= div;
        for (int r = 0; r < 4; r++) {
          if (r == col || a[r, col] == 0.0) continue;
          double factor = a[r, col];
          for (int c = 0; c < 8; c++) a[r, c] -= factor * a[col, c];
        }
      }
      Matrix4x4 result = default(Matrix4x4);
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++) result[r, c] = (float)a[r, 4 + c];
      return result;
    }

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
      Matrix4x4 m = default(Matrix4x4);
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
      return m;
    }

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
      m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
      m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
      m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
      m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

    /// <summary>
    /// Unity's == compares the four columns with Vector4's approximate equality, so tiny float
    /// differences still count as equal there. Here every element must match exactly, as in Equals.
    /// </summary>
    public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
    public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);

    public bool Equals(Matrix4x4 other) {
      for (int i = 0; i < 16; i++) if (this[i] != other[i]) return false;
      return true;
    }

    public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
    public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
    public override string ToString() => GetRow(0) + "\n" + GetRow(1) + "\n" + GetRow(2) + "\n" + GetRow(3);
  }
}

// Stand-in for the engine's UnityEngine.Random: a seeded xorshift128 generator, deterministic from InitState
// (seed 0 at start) and restorable through Random.state.
using System;

namespace UnityEngine {
  public static class Random {
    [Serializable]
    public struct State {
      [SerializeField] internal uint s0;
      [SerializeField] internal uint s1;
      [SerializeField] internal uint s2;
      [SerializeField] internal uint s3;
    }

    private static State s_State = Seeded(0);

    public static State state {
      get => s_State;
      set => s_State = value;
    }

    private static State Seeded(int seed) {
      unchecked {
        var st = new State { s0 = (uint)seed };
        st.s1 = st.s0 * 1812433253u + 1u;
        st.s2 = st.s1 * 1812433253u + 1u;
        st.s3 = st.s2 * 1812433253u + 1u;
        return st;
      }
    }

    public static void InitState(int seed) => s_State = Seeded(seed);

    private static uint Next() {
      uint t = s_State.s0 ^ (s_State.s0 << 11);
      s_State.s0 = s_State.s1;
      s_State.s1 = s_State.s2;
      s_State.s2 = s_State.s3;
      s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
      return s_State.s3;
    }

    /// <summary>A float in [0, 1], both ends included.</summary>
    public static float value => (Next() & 0x7FFFFFu) / 8388607f;

    /// <summary>A float in [minInclusive, maxInclusive].</summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
    public static int Range(int minInclusive, int maxExclusive) {
      if (maxExclusive <= minInclusive) return minInclusive;
      return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
    }

    public static Vector2 insideUnitCircle {
      get {
        float angle = value * 2f * Mathf.PI, radius = Mathf.Sqrt(value);
        return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
      }
    }

    private static Vector3 onUnitSphere {
      get {
        float z = Range(-1f, 1f), angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z);
        return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
      }
    }

    public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

    public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
    public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) =>
      ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) =>
      ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax) {
      Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
      c.a = Mathf.Lerp(alphaMin, alphaMax, value);
      return c;
    }
  }
}

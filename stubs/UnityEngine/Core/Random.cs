// Stand-in for the engine's UnityEngine.Random, written from what the game asks of it: one shared generator,
// deterministic from InitState (seed 0 at start), whose state the game reads and puts back (PerlinHeightMap);
// floats in [0, 1], int and float ranges, points in the unit circle and sphere, and colours.
// The generator is SplitMix64: a 64-bit counter advanced by a fixed odd step, each value scrambled out of it.
using System;

namespace UnityEngine {
  public static class Random {
    [Serializable]
    public struct State {
      [SerializeField] internal ulong counter;
    }

    private const ulong Step = 0x9E3779B97F4A7C15UL;

    private static State s_State = Seeded(0);

    public static State state {
      get => s_State;
      set => s_State = value;
    }

    /// <summary>Scrambles a 64-bit value so that neighbouring inputs give unrelated outputs.</summary>
    private static ulong Mix(ulong z) {
      unchecked {
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
      }
    }

    private static State Seeded(int seed) => new State { counter = Mix((ulong)(long)seed) };

    public static void InitState(int seed) => s_State = Seeded(seed);

    private static ulong Next() {
      unchecked { s_State.counter += Step; }
      return Mix(s_State.counter);
    }

    /// <summary>A float in [0, 1], both ends included: the top 24 bits of a draw over their largest value.</summary>
    public static float value => (Next() >> 40) / 16777215f;

    /// <summary>A float in [minInclusive, maxInclusive].</summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    /// <summary>An int in [minInclusive, maxExclusive) (the whole int range included); minInclusive when the range is empty.</summary>
    public static int Range(int minInclusive, int maxExclusive) {
      if (maxExclusive <= minInclusive) return minInclusive;
      ulong span = (ulong)((long)maxExclusive - minInclusive);
      return (int)(minInclusive + (long)(((Next() >> 32) * span) >> 32));
    }

    /// <summary>A point drawn evenly from the disc of radius 1: points of the square outside it are drawn again.</summary>
    public static Vector2 insideUnitCircle {
      get {
        while (true) {
          var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
          if (p.x * p.x + p.y * p.y <= 1f) return p;
        }
      }
    }

    /// <summary>A point drawn evenly from the ball of radius 1: points of the cube outside it are drawn again.</summary>
    public static Vector3 insideUnitSphere {
      get {
        while (true) {
          var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
          if (p.x * p.x + p.y * p.y + p.z * p.z <= 1f) return p;
        }
      }
    }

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

// Stand-in for the engine's UnityEngine.Mathf: float math helpers the game calls, written from their names and uses.
using System;

namespace UnityEngine {
  public static class Mathf {
    public const float PI = (float)Math.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float NegativeInfinity = float.NegativeInfinity;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;
    public static readonly float Epsilon = float.Epsilon;

    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Tan(float f) => (float)Math.Tan(f);
    public static float Atan(float f) => (float)Math.Atan(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int value) => Math.Abs(value);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Log(float f) => (float)Math.Log(f);
    public static float Log(float f, float p) => (float)Math.Log(f, p);
    public static float Ceil(float f) => (float)Math.Ceiling(f);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    public static float Sign(float f) => f >= 0f ? 1f : -1f;

    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;

    public static float Min(params float[] values) {
      if (values.Length == 0) return 0f;
      float m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
      return m;
    }

    public static int Min(params int[] values) {
      if (values.Length == 0) return 0;
      int m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
      return m;
    }

    public static float Max(params float[] values) {
      if (values.Length == 0) return 0f;
      float m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
      return m;
    }

    public static int Max(params int[] values) {
      if (values.Length == 0) return 0;
      int m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
      return m;
    }

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);

    /// <summary>Equal within a millionth of the larger magnitude, or of 1 near zero: a float's rounding stays inside it.</summary>
    public static bool Approximately(float a, float b) =>
      Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
    public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

    /// <summary>Shortest signed difference from current to target, in degrees (-180..180].</summary>
    public static float DeltaAngle(float current, float target) {
      float delta = Repeat(target - current, 360f);
      if (delta > 180f) delta -= 360f;
      return delta;
    }

    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

    public static float MoveTowards(float current, float target, float maxDelta) =>
      Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) =>
      SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) =>
      SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);

    /// <summary>Moves current towards target as a critically damped spring that settles in about smoothTime:
    /// never past the target, never faster than maxSpeed; currentVelocity carries the speed from call to call.</summary>
    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
      if (deltaTime <= 0f) return current;
      // The spring's exact motion over deltaTime: x(t) = (x0 + (v0 + rate x0) t) e^(-rate t), x0 the offset from the target.
      double rate = 2.0 / Math.Max(smoothTime, 1e-4f), offset = current - target, decay = Math.Exp(-rate * deltaTime);
      // Unity's SmoothDamp approximates the decay with the cubic 1/(1 + x + 0.48x² + 0.235x³),
      // where x = rate * deltaTime, instead of this exact exponential. So results match Unity only
      // closely for small steps and drift apart for large ones.
      double drift = currentVelocity + rate * offset;
      double next = target + (offset + drift * deltaTime) * decay;
      double velocity = (currentVelocity - rate * drift * deltaTime) * decay;
      // Unity applies maxSpeed by clamping the offset from the target to maxSpeed * smoothTime
      // before stepping. Here the step itself is capped at maxSpeed * deltaTime. For example, with
      // maxSpeed 2, smoothTime 1 and deltaTime 0.1, a frame moves at most 0.2 here, while Unity
      // only limits the offset to 2.
      double maxStep = (double)maxSpeed * deltaTime;
      if (Math.Abs(next - current) > maxStep) {
        next = current + Math.Sign(next - current) * maxStep;
        velocity = Math.Sign(velocity) * Math.Min(Math.Abs(velocity), maxSpeed);
      }
      if ((current - target) * (next - target) < 0.0) {
        next = target;
        velocity = 0.0;
      }
      currentVelocity = (float)velocity;
      return (float)next;
    }

    public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) =>
      SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);

    public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) =>
      SmoothDampAngle(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);

    public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) =>
      SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime, maxSpeed, deltaTime);

    /// <summary>sRGB to linear conversion of one channel.</summary>
    public static float GammaToLinearSpace(float value) =>
      value <= 0.04045f ? value / 12.92f : Pow((value + 0.055f) / 1.055f, 2.4f);

    /// <summary>2D gradient noise in about [0, 1], 0.5 on integer lattice points.</summary>
    public static float PerlinNoise(float x, float y) {
      int xi = FloorToInt(x), yi = FloorToInt(y);
      float xf = x - xi, yf = y - yi;
      float u = Fade(xf), v = Fade(yf);
      float n00 = Grad(Hash(xi, yi), xf, yf);
      float n10 = Grad(Hash(xi + 1, yi), xf - 1f, yf);
      float n01 = Grad(Hash(xi, yi + 1), xf, yf - 1f);
      float n11 = Grad(Hash(xi + 1, yi + 1), xf - 1f, yf - 1f);
      float n = LerpUnclamped(LerpUnclamped(n00, n10, u), LerpUnclamped(n01, n11, u), v);
      return Clamp01(0.5f + n * 0.7071f);
    }

    private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    private static int Hash(int x, int y) {
      unchecked {
        uint h = (uint)x * 0x27d4eb2dU ^ (uint)y * 0x165667b1U;
        h ^= h >> 15;
        h *= 0x85ebca6bU;
        h ^= h >> 13;
        return (int)(h & 7);
      }
    }

    private static float Grad(int hash, float x, float y) {
      switch (hash) {
        case 0: return x + y;
        case 1: return -x + y;
        case 2: return x - y;
        case 3: return -x - y;
        case 4: return x;
        case 5: return -x;
        case 6: return y;
        default: return -y;
      }
    }
  }
}

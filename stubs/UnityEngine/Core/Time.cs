// Stand-in for the engine's UnityEngine.Time: the simulated clock that Engine.Step advances by a fixed step per
// frame (scaled by timeScale for the scaled values); realtimeSinceStartup is the unscaled simulated time.
namespace UnityEngine {
  public static class Time {
    private static float s_TimeScale = 1f;
    private static float s_DeltaTime;
    private static float s_SavedDeltaTime;

    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float realtimeSinceStartup => unscaledTime;
    public static int frameCount { get; private set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float deltaTime => s_DeltaTime;

    public static float timeScale {
      get => s_TimeScale;
      set => s_TimeScale = value < 0f ? 0f : value;
    }

    internal static void Advance(float unscaledStep) {
      frameCount++;
      unscaledDeltaTime = unscaledStep;
      unscaledTime += unscaledStep;
      s_DeltaTime = unscaledStep * s_TimeScale;
      time += s_DeltaTime;
    }

    /// <summary>Inside FixedUpdate deltaTime is the fixed step.</summary>
    internal static void BeginFixedStep() {
      s_SavedDeltaTime = s_DeltaTime;
      s_DeltaTime = fixedDeltaTime;
    }

    internal static void EndFixedStep() => s_DeltaTime = s_SavedDeltaTime;

    /// <summary>The clock starts again; the frame count goes on, as the game's per-frame caches in statics expect.</summary>
    internal static void Reset() {
      time = unscaledTime = unscaledDeltaTime = s_DeltaTime = 0f;
      s_TimeScale = 1f;
      fixedDeltaTime = 0.02f;
    }
  }
}

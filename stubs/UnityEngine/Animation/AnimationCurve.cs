// Stand-in for the engine's curves and gradients (AnimationCurve, Keyframe, WrapMode, Gradient): they
// hold their keys and really evaluate them (Hermite curves between curve keys, linear blends between
// gradient keys).
using System;
using System.Linq;

namespace UnityEngine {
  public enum WrapMode {
    Default = 0,
    Once = 1,
    Clamp = 1,
    Loop = 2,
    PingPong = 4,
    ClampForever = 8
  }

  /// <summary>
  /// Keys in this stub carry no weights, so every segment is an unweighted Hermite curve. Unity's
  /// Keyframe also has inWeight, outWeight and weightedMode, which can reshape a segment.
  /// </summary>
  [Serializable]
  public struct Keyframe {
    [SerializeField]
    private float m_Time;
    [SerializeField]
    private float m_Value;
    [SerializeField]
    private float m_InTangent;
    [SerializeField]
    private float m_OutTangent;

    public Keyframe(float time, float value) : this(time, value, 0, 0) { }

    public Keyframe(float time, float value, float inTangent, float outTangent) {
      m_Time = time;
      m_Value = value;
      m_InTangent = inTangent;
      m_OutTangent = outTangent;
    }

    public float time { get => m_Time; set => m_Time = value; }
    public float value { get => m_Value; set => m_Value = value; }
    public float inTangent { get => m_InTangent; set => m_InTangent = value; }
    public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
  }

  [Serializable]
  public class AnimationCurve {
    [SerializeField]
    private Keyframe[] m_Keys;
    [SerializeField]
    private WrapMode m_PreWrapMode = WrapMode.Clamp;
    [SerializeField]
    private WrapMode m_PostWrapMode = WrapMode.Clamp;

    public AnimationCurve() : this(new Keyframe[0]) { }

    public AnimationCurve(params Keyframe[] keys) {
      this.keys = keys;
    }

    /// <summary>Kept sorted by time.</summary>
    public Keyframe[] keys {
      get => (Keyframe[])(m_Keys ?? new Keyframe[0]).Clone();
      set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
    }

    public WrapMode preWrapMode { get => m_PreWrapMode; set => m_PreWrapMode = value; }
    public WrapMode postWrapMode { get => m_PostWrapMode; set => m_PostWrapMode = value; }

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      float slope = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
    }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    public static AnimationCurve Constant(float timeStart, float timeEnd, float value) {
      return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }

    /// <summary>Replaces the key at index and returns its index in time order.</summary>
    public int MoveKey(int index, Keyframe key) {
      Keyframe[] all = keys;
      all[index] = key;
      keys = all;
      return Array.IndexOf(m_Keys, key);
    }

    public float Evaluate(float time) {
      if (m_Keys == null || m_Keys.Length == 0) {
        return 0;
      }
      Keyframe first = m_Keys[0];
      Keyframe last = m_Keys[m_Keys.Length - 1];
      float span = last.time - first.time;
      if (span > 0 && (time < first.time || time > last.time)) {
        WrapMode mode = time < first.time ? m_PreWrapMode : m_PostWrapMode;
        float offset = time - first.time;
        if (mode == WrapMode.Loop) {
          time = first.time + (offset % span + span) % span;
        } else if (mode == WrapMode.PingPong) {
          float t = (offset % (2 * span) + 2 * span) % (2 * span);
          time = first.time + (t > span ? 2 * span - t : t);
        }
      }
      if (time <= first.time) {
        return first.value;
      }
      if (time >= last.time) {
        return last.value;
      }
      int i = 1;
      while (m_Keys[i].time < time) {
        i++;
      }
      Keyframe a = m_Keys[i - 1];
      Keyframe b = m_Keys[i];
      float dt = b.time - a.time;
      float s = (time - a.time) / dt;
      float s2 = s * s;
      float s3 = s2 * s;
      return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
        + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
    }
  }

  [Serializable]
  public struct GradientColorKey {
    public Color color;
    public float time;

    public GradientColorKey(Color col, float time) {
      color = col;
      this.time = time;
    }
  }

  [Serializable]
  public struct GradientAlphaKey {
    public float alpha;
    public float time;

    public GradientAlphaKey(float alpha, float time) {
      this.alpha = alpha;
      this.time = time;
    }
  }

  [Serializable]
  public class Gradient {
    [SerializeField]
    private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
    [SerializeField]
    private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

    public GradientColorKey[] colorKeys {
      get => (GradientColorKey[])m_ColorKeys.Clone();
      set => m_ColorKeys = value.OrderBy(k => k.time).ToArray();
    }

    public GradientAlphaKey[] alphaKeys {
      get => (GradientAlphaKey[])m_AlphaKeys.Clone();
      set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray();
    }

    /// <summary>
    /// This stub always blends linearly between neighbouring keys. Unity's Gradient also has a mode
    /// setting, and its Fixed option jumps to the next key's colour instead of blending.
    /// </summary>
    public Color Evaluate(float time) {
      Color color = Blend(m_ColorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.white);
      color.a = Blend(m_AlphaKeys.Select(k => (k.time, new Color(0, 0, 0, k.alpha))).ToArray(), time, Color.white).a;
      return color;
    }

    private static Color Blend((float time, Color color)[] keys, float time, Color fallback) {
      if (keys.Length == 0) {
        return fallback;
      }
      if (time <= keys[0].time) {
        return keys[0].color;
      }
      for (int i = 1; i < keys.Length; i++) {
        if (time <= keys[i].time) {
          float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
          return Color.Lerp(keys[i - 1].color, keys[i].color, t);
        }
      }
      return keys[keys.Length - 1].color;
    }
  }
}

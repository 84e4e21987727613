// Stand-in for the engine's UnityEngine.Color and Color32: RGBA colours (float 0..1 and byte 0..255).
using System;
using System.Globalization;

namespace UnityEngine {
  [Serializable]
  public struct Color : IEquatable<Color> {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    /// <summary>
    /// Unity's Color also defines clear and gray, which this stub does not.
    /// </summary>
    public static Color red => new Color(1f, 0f, 0f, 1f);
    public static Color green => new Color(0f, 1f, 0f, 1f);
    public static Color blue => new Color(0f, 0f, 1f, 1f);
    public static Color white => new Color(1f, 1f, 1f, 1f);
    public static Color black => new Color(0f, 0f, 0f, 1f);
    public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
    public static Color cyan => new Color(0f, 1f, 1f, 1f);
    public static Color magenta => new Color(1f, 0f, 1f, 1f);
    public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);

    public float this[int index] {
      get {
        switch (index) {
          case 0: return r;
          case 1: return g;
          case 2: return b;
          case 3: return a;
          default: throw new IndexOutOfRangeException("Invalid Color index!");
        }
      }
      set {
        switch (index) {
          case 0: r = value; break;
          case 1: g = value; break;
          case 2: b = value; break;
          case 3: a = value; break;
          default: throw new IndexOutOfRangeException("Invalid Color index!");
        }
      }
    }

    /// <summary>This colour with r, g, b converted from sRGB to linear.</summary>
    public Color linear => new Color(Mathf.GammaToLinearSpace(r), Mathf.GammaToLinearSpace(g), Mathf.GammaToLinearSpace(b), a);
    public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

    public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
    public static Color LerpUnclamped(Color a, Color b, float t) =>
      new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

    public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);

    public static Color HSVToRGB(float H, float S, float V, bool hdr) {
      if (S <= 0f) return new Color(V, V, V, 1f);
      float h = (H - (float)Math.Floor(H)) * 6f;
      int sector = (int)Math.Floor(h);
      float f = h - sector;
      float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
      Color c;
      switch (sector) {
        case 0: c = new Color(V, t, p); break;
        case 1: c = new Color(q, V, p); break;
        case 2: c = new Color(p, V, t); break;
        case 3: c = new Color(p, q, V); break;
        case 4: c = new Color(t, p, V); break;
        default: c = new Color(V, p, q); break;
      }
      if (!hdr) {
        c.r = Mathf.Clamp01(c.r);
        c.g = Mathf.Clamp01(c.g);
        c.b = Mathf.Clamp01(c.b);
      }
      return c;
    }

    public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
    public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
    public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
    public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
    public static Color operator *(float b, Color a) => a * b;
    public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);
    public static bool operator ==(Color a, Color b) => (Vector4)a == (Vector4)b;
    public static bool operator !=(Color a, Color b) => !(a == b);
    public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
    public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

    public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
    public override bool Equals(object other) => other is Color c && Equals(c);
    public override int GetHashCode() => ((Vector4)this).GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  [Serializable]
  public struct Color32 : IEquatable<Color32> {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

    public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
    public override bool Equals(object other) => other is Color32 c && Equals(c);
    public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;
    public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
  }
}

// Stand-in for the engine's textures: a Texture2D really holds its pixels (SetPixel/GetPixel,
// raw data in its format, PNG and JPEG images read by the served StbImageSharp and written by
// StbImageWriteSharp); nothing is uploaded or drawn.
using System;
using System.IO;
using System.Runtime.InteropServices;
using StbImageSharp;
using StbImageWriteSharp;
using Unity.Collections;

namespace UnityEngine {
  /// <summary>
  /// Textures whose Texture2D keeps a Color array, bottom row first, passed through Encode and
  /// Decode so stored values keep only what the texture's format holds; raw data and image files
  /// are converted from and to that array, with rows flipped for PNG and JPEG.
  /// </summary>
  public enum TextureFormat {
    Alpha8 = 1,
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5,
    RFloat = 18
  }

  public enum FilterMode {
    Point,
    Bilinear,
    Trilinear
  }

  public enum TextureWrapMode {
    Repeat,
    Clamp
  }

  public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }
    public int anisoLevel { get; set; } = 1;
  }

  public sealed class Texture2D : Texture {
    private static Texture2D _white;
    private static Texture2D _black;

    private Color[] _pixels;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

    /// <summary>
    /// The mip chain and linear flags are ignored; no mipmaps are kept.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) {
      Resize(width, height, textureFormat, mipChain);
    }

    private TextureFormat format;

    public static Texture2D whiteTexture => _white ?? (_white = Filled(Color.white));

    public static Texture2D blackTexture => _black ?? (_black = Filled(new Color(0, 0, 0, 0)));

    private static Texture2D Filled(Color color) {
      var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
      for (int i = 0; i < texture._pixels.Length; i++) {
        texture._pixels[i] = color;
      }
      return texture;
    }

    public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) {
      this.width = width;
      this.height = height;
      this.format = format;
      // Resizing leaves every pixel clear black, while Unity leaves the contents undefined.
      _pixels = new Color[width * height];
      return true;
    }

    public void SetPixel(int x, int y, Color color) {
      if (x >= 0 && y >= 0 && x < width && y < height) {
        _pixels[y * width + x] = Encode(color);
      }
    }

    /// <summary>Outside the texture the wrap mode decides which pixel is read.</summary>
    public Color GetPixel(int x, int y) {
      if (width == 0 || height == 0) {
        return default(Color);
      }
      return _pixels[Wrap(y, height) * width + Wrap(x, width)];
    }

    public Color GetPixelBilinear(float u, float v) {
      float x = u * width - 0.5f;
      float y = v * height - 0.5f;
      int x0 = (int)Math.Floor(x);
      int y0 = (int)Math.Floor(y);
      float tx = x - x0;
      float ty = y - y0;
      Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
      Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
      return Color.Lerp(bottom, top, ty);
    }

    public void SetPixels(Color[] colors) {
      if (colors.Length != _pixels.Length) {
        throw new ArgumentException("SetPixels needs one color per pixel");
      }
      for (int i = 0; i < colors.Length; i++) {
        _pixels[i] = Encode(colors[i]);
      }
    }

    public Color32[] GetPixels32() {
      var colors = new Color32[_pixels.Length];
      for (int i = 0; i < colors.Length; i++) {
        colors[i] = _pixels[i];
      }
      return colors;
    }

    /// <summary>Nothing is rendered, so the pixels read from the active render target are clear black.</summary>
    public void ReadPixels(Rect source, int destX, int destY) {
      for (int y = 0; y < (int)source.height; y++) {
        for (int x = 0; x < (int)source.width; x++) {
          SetPixel(destX + x, destY + y, new Color(0, 0, 0, 0));
        }
      }
    }

    /// <summary>
    /// Pixel changes are read back at once with no upload, so a missing Apply goes unnoticed here,
    /// unlike Unity, where the GPU copy stays old until Apply.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

    /// <summary>Takes the size and pixels of a PNG or JPEG image; other data is refused and the texture stays as it is.</summary>
    public bool LoadImage(byte[] data) {
      ImageResult image;
      try {
        image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
      } catch (Exception) {
        return false;
      }
      Resize(image.Width, image.Height, TextureFormat.RGBA32, false);
      for (int y = 0; y < height; y++) {
        for (int x = 0; x < width; x++) {
          int at = ((height - 1 - y) * width + x) * 4;
          _pixels[y * width + x] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
        }
      }
      return true;
    }

    public byte[] EncodeToPNG() => EncodeImage((writer, rgba, output) =>
      writer.WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, output));

    /// <summary>A JPEG of the pixels at quality 75 (the alpha is dropped).</summary>
    public byte[] EncodeToJPG() => EncodeImage((writer, rgba, output) =>
      writer.WriteJpg(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, output, 75));

    /// <summary>Hands the pixels, top row first as image files hold them, to one of StbImageWriteSharp's writers.</summary>
    private byte[] EncodeImage(Action<ImageWriter, byte[], Stream> write) {
      var rgba = new byte[width * height * 4];
      for (int y = 0; y < height; y++) {
        for (int x = 0; x < width; x++) {
          Color32 c = _pixels[y * width + x];
          int at = ((height - 1 - y) * width + x) * 4;
          rgba[at] = c.r; rgba[at + 1] = c.g; rgba[at + 2] = c.b; rgba[at + 3] = c.a;
        }
      }
      using (var output = new MemoryStream()) {
        write(new ImageWriter(), rgba, output);
        return output.ToArray();
      }
    }

    public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct {
      byte[] bytes = ToBytes(data.items);
      int size = PixelSize(format);
      if (bytes.Length < _pixels.Length * size) {
        throw new ArgumentException("LoadRawTextureData needs data for every pixel");
      }
      for (int i = 0; i < _pixels.Length; i++) {
        _pixels[i] = Decode(bytes, i * size);
      }
    }

    /// <summary>The pixels in the texture's format, seen as elements of T.</summary>
    public NativeArray<T> GetRawTextureData<T>() where T : struct {
      // The result is a fresh copy, so writing into it leaves the texture unchanged, unlike Unity,
      // whose array points at the texture's own memory.
      int size = PixelSize(format);
      var bytes = new byte[_pixels.Length * size];
      for (int i = 0; i < _pixels.Length; i++) {
        Encode(_pixels[i], bytes, i * size);
      }
      var items = new T[bytes.Length / Marshal.SizeOf(typeof(T))];
      GCHandle handle = GCHandle.Alloc(items, GCHandleType.Pinned);
      try {
        Marshal.Copy(bytes, 0, handle.AddrOfPinnedObject(), items.Length * Marshal.SizeOf(typeof(T)));
      } finally {
        handle.Free();
      }
      return new NativeArray<T>(items, Allocator.None);
    }

    private static byte[] ToBytes<T>(T[] items) where T : struct {
      var bytes = new byte[items.Length * Marshal.SizeOf(typeof(T))];
      GCHandle handle = GCHandle.Alloc(items, GCHandleType.Pinned);
      try {
        Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length);
      } finally {
        handle.Free();
      }
      return bytes;
    }

    private int Wrap(int i, int size) {
      if (wrapMode == TextureWrapMode.Clamp) {
        return Math.Min(Math.Max(i, 0), size - 1);
      }
      return ((i % size) + size) % size;
    }

    private static int PixelSize(TextureFormat format) {
      switch (format) {
        case TextureFormat.Alpha8: return 1;
        case TextureFormat.RGB24: return 3;
        default: return 4;
      }
    }

    /// <summary>What the format keeps of a color.</summary>
    private Color Encode(Color color) {
      var bytes = new byte[4];
      Encode(color, bytes, 0);
      return Decode(bytes, 0);
    }

    private void Encode(Color color, byte[] bytes, int offset) {
      Color32 c = color;
      switch (format) {
        case TextureFormat.Alpha8:
          bytes[offset] = c.a;
          break;
        case TextureFormat.RGB24:
          bytes[offset] = c.r; bytes[offset + 1] = c.g; bytes[offset + 2] = c.b;
          break;
        case TextureFormat.ARGB32:
          bytes[offset] = c.a; bytes[offset + 1] = c.r; bytes[offset + 2] = c.g; bytes[offset + 3] = c.b;
          break;
        case TextureFormat.RFloat:
          Array.Copy(BitConverter.GetBytes(color.r), 0, bytes, offset, 4);
          break;
        default:
          bytes[offset] = c.r; bytes[offset + 1] = c.g; bytes[offset + 2] = c.b; bytes[offset + 3] = c.a;
          break;
      }
    }

    private Color Decode(byte[] bytes, int offset) {
      switch (format) {
        case TextureFormat.Alpha8:
          return new Color32(255, 255, 255, bytes[offset]);
        case TextureFormat.RGB24:
          return new Color32(bytes[offset], bytes[offset + 1], bytes[offset + 2], 255);
        case TextureFormat.ARGB32:
          return new Color32(bytes[offset + 1], bytes[offset + 2], bytes[offset + 3], bytes[offset]);
        case TextureFormat.RFloat:
          return new Color(BitConverter.ToSingle(bytes, offset), 0, 0, 1);
        default:
          return new Color32(bytes[offset], bytes[offset + 1], bytes[offset + 2], bytes[offset + 3]);
      }
    }
  }
}

// Stand-in for the engine's render textures: they hold their size and settings; nothing is drawn
// into them.
namespace UnityEngine {
  /// <summary>
  /// Render textures that only record size, depth, format and a created flag, which Create and
  /// Release toggle.
  /// </summary>
  public enum RenderTextureFormat {
    ARGB32 = 0,
    Depth = 1,
    ARGBHalf = 2,
    Default = 7,
    R8 = 16,
    RHalf = 15
  }

  public enum RenderTextureReadWrite {
    Default,
    Linear,
    sRGB
  }

  /// <summary>A render texture's color or depth buffer.</summary>
  public struct RenderBuffer {
    internal RenderTexture texture;
  }

  public struct RenderTextureDescriptor {
    private readonly int _width;
    private readonly int _height;
    private readonly RenderTextureFormat _colorFormat;
    private readonly int _depthBufferBits;

    public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this() {
      _width = width;
      _height = height;
      _colorFormat = colorFormat;
      _depthBufferBits = depthBufferBits;
      sRGB = true;
    }

    public bool sRGB { get; set; }
    public bool enableRandomWrite { get; set; }
  }

  public class RenderTexture : Texture {
    private bool _created;

    public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) {
      this.width = width;
      this.height = height;
      this.depth = depth;
      this.format = format;
    }

    /// <summary>The render target that ReadPixels reads from.</summary>
    public static RenderTexture active { get; set; }

    public int depth { get; }
    public RenderTextureFormat format { get; }
    public bool enableRandomWrite { get; set; }
    public bool useMipMap { get; set; }
    public bool autoGenerateMips { get; set; } = true;
    public RenderBuffer colorBuffer => new RenderBuffer { texture = this };
    public RenderBuffer depthBuffer => new RenderBuffer { texture = this };

    public bool Create() {
      _created = true;
      return true;
    }

    public bool IsCreated() => _created;

    public void Release() {
      _created = false;
    }

    /// <summary>
    /// Each call makes a new texture, unlike Unity, which hands out pooled ones.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) {
      return new RenderTexture(width, height, depthBuffer);
    }

    public static void ReleaseTemporary(RenderTexture temp) {
      temp.Release();
    }
  }
}

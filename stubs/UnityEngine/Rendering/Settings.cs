// Stand-in for the engine's display and device settings (QualitySettings, RenderSettings, Screen,
// Cursor, SystemInfo): they hold what the game sets; the screen is a fixed 1920x1080 window.
using System;

namespace UnityEngine {
  /// <summary>
  /// Static settings that keep whatever is assigned; Screen lists only its current size among its
  /// resolutions and derives fullScreen from fullScreenMode.
  /// </summary>
  public enum ShadowQuality {
    Disable,
    HardOnly,
    All
  }

  public enum ShadowResolution {
    Low,
    Medium,
    High,
    VeryHigh
  }

  public enum ShadowProjection {
    CloseFit,
    StableFit
  }

  public enum AnisotropicFiltering {
    Disable,
    Enable,
    ForceEnable
  }

  public static class QualitySettings {
    public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
    public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
    public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
    public static int shadowCascades { get; set; } = 4;
    public static float shadowDistance { get; set; } = 150;
    public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    public static int vSyncCount { get; set; } = 1;
  }

  public static class RenderSettings {
    public static Color ambientSkyColor { get; set; }
    public static Color ambientEquatorColor { get; set; }
    public static Color ambientGroundColor { get; set; }
    public static bool fog { get; set; }
    public static Material skybox { get; set; }
  }

  public enum FullScreenMode {
    ExclusiveFullScreen,
    FullScreenWindow,
    MaximizedWindow,
    Windowed
  }

  public struct Resolution {
    public int width { get; set; }
    public int height { get; set; }
  }

  public static class Screen {
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;
    public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

    public static bool fullScreen {
      get => fullScreenMode != FullScreenMode.Windowed;
      set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
    }

    public static Resolution currentResolution => new Resolution { width = width, height = height };

    public static Resolution[] resolutions => new[] { currentResolution };

    /// <summary>
    /// The new size shows at once, unlike Unity, which applies it after the current frame.
    /// </summary>
    public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
      Screen.width = width;
      Screen.height = height;
      fullScreenMode = fullscreenMode;
    }

    public static void SetResolution(int width, int height, bool fullscreen) {
      SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
  }

  public enum CursorMode {
    Auto,
    ForceSoftware
  }

  public enum CursorLockMode {
    None,
    Locked,
    Confined
  }

  public static class Cursor {
    public static bool visible { get; set; } = true;
    public static CursorLockMode lockState { get; set; }

    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
  }

  public enum OperatingSystemFamily {
    Other,
    MacOSX,
    Windows,
    Linux
  }

  public enum DeviceType {
    Unknown,
    Handheld,
    Console,
    Desktop
  }

  public static class SystemInfo {
    public static string deviceModel => "stand-in";
    public static string operatingSystem => Environment.OSVersion.ToString();
    public static OperatingSystemFamily operatingSystemFamily => Environment.OSVersion.Platform == PlatformID.Unix ? OperatingSystemFamily.Linux : OperatingSystemFamily.Windows;
    public static DeviceType deviceType => DeviceType.Desktop;
    public static string deviceUniqueIdentifier => Environment.MachineName;

    /// <summary>No GPU here, so readbacks go through the texture path.</summary>
    public static bool supportsAsyncGPUReadback => false;

    /// <summary>
    /// Every format counts as supported here, whatever the device.
    /// </summary>
    public static bool SupportsTextureFormat(TextureFormat format) => true;

    public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
  }
}

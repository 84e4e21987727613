// Stand-in for the engine's AssetBundle, TerrainData and WindZone, and the first post-processing stack's
// GraphicsUtils: no bundle can be read, and terrain and wind hold what the game sets.
namespace UnityEngine {
  /// <summary>An asset bundle of the engine's own binary format, which can't be read here.</summary>
  public sealed class AssetBundle : Object {
    /// <summary>No bundle can be read: logs it and returns null, as the engine does for a file it can't read.</summary>
    public static AssetBundle LoadFromFile(string path) {
      Debug.LogError("Unable to read header from archive file: " + path);
      return null;
    }

    public Object[] LoadAllAssets() => new Object[0];
  }

  public sealed class TerrainData : Object {
    public Vector3 size { get; set; }
    public int heightmapWidth { get; set; }
    public int heightmapHeight { get; set; }
  }

  public sealed class WindZone : Component {
    [SerializeField]
    private float m_WindMain = 1;
    [SerializeField]
    private float m_WindTurbulence = 1;

    public float windMain { get => m_WindMain; set => m_WindMain = value; }
    public float windTurbulence { get => m_WindTurbulence; set => m_WindTurbulence = value; }
  }
}

namespace UnityEngine.PostProcessing {
  /// <summary>Helper of the first post-processing stack.</summary>
  public static class GraphicsUtils {
    public static void Destroy(Object obj) {
      Object.Destroy(obj);
    }
  }
}

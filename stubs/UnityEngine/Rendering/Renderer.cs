// Stand-in for the engine's renderer components: they hold their materials, mesh, sprite, line points
// and property block; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  /// <summary>
  /// Renderers that store what is assigned; the first read of materials or material swaps the
  /// shared array for named copies until sharedMaterials is set again, and MeshFilter,
  /// SpriteRenderer and LineRenderer add their mesh, sprite and point array.
  /// </summary>
  public class Renderer : Component {
    [SerializeField]
    private Material[] _sharedMaterials = new Material[0];
    private bool _ownsMaterials;
    private MaterialPropertyBlock _propertyBlock;

    [SerializeField]
    private bool m_Enabled = true;

    public bool enabled {
      get => m_Enabled;
      set => m_Enabled = value;
    }

    /// <summary>No camera draws anything here, so nothing counts as seen.</summary>
    public bool isVisible => false;

    [SerializeField]
    private Bounds m_Bounds;

    /// <summary>
    /// Only the value assigned is returned, unlike Unity, which computes the bounds from what the
    /// renderer draws.
    /// </summary>
    public Bounds bounds {
      get => m_Bounds;
      set => m_Bounds = value;
    }

    public Material sharedMaterial {
      get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
      set => sharedMaterials = new[] { value };
    }

    public Material[] sharedMaterials {
      get => (Material[])_sharedMaterials.Clone();
      set {
        _sharedMaterials = (Material[])value.Clone();
        _ownsMaterials = false;
      }
    }

    /// <summary>The renderer's own copy of its first material, made on first use.</summary>
    public Material material {
      get => materials.FirstOrDefault();
      set => sharedMaterial = value;
    }

    /// <summary>The renderer's own copies of its materials, made on first use.</summary>
    public Material[] materials {
      get {
        if (!_ownsMaterials) {
          _sharedMaterials = _sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
          _ownsMaterials = true;
        }
        return (Material[])_sharedMaterials.Clone();
      }
      set => sharedMaterials = value;
    }

    public void GetSharedMaterials(List<Material> materials) {
      materials.Clear();
      materials.AddRange(_sharedMaterials);
    }

    public void SetPropertyBlock(MaterialPropertyBlock properties) {
      _propertyBlock = properties;
    }
  }

  public class MeshRenderer : Renderer { }

  public sealed class MeshFilter : Component {
    [SerializeField]
    private Mesh _mesh;

    public Mesh sharedMesh {
      get => _mesh;
      set => _mesh = value;
    }

    /// <summary>The filter's own copy of its mesh is not made here: mesh and sharedMesh are one.</summary>
    public Mesh mesh {
      get => _mesh ?? (_mesh = new Mesh());
      set => _mesh = value;
    }
  }

  public sealed class SpriteRenderer : Renderer {
    [SerializeField]
    private Sprite m_Sprite;

    public Sprite sprite {
      get => m_Sprite;
      set => m_Sprite = value;
    }
  }

  public sealed class LineRenderer : Renderer {
    [SerializeField]
    private Vector3[] _positions = new Vector3[0];

    public int positionCount {
      get => _positions.Length;
      set => System.Array.Resize(ref _positions, value);
    }

    [SerializeField]
    private float m_WidthMultiplier = 1;

    public float widthMultiplier {
      get => m_WidthMultiplier;
      set => m_WidthMultiplier = value;
    }

    [SerializeField]
    private float m_StartWidth = 1;
    [SerializeField]
    private float m_EndWidth = 1;

    [SerializeField]
    private int m_NumCornerVertices;

    public int numCornerVertices {
      get => m_NumCornerVertices;
      set => m_NumCornerVertices = value;
    }
    [SerializeField]
    private Color m_StartColor = Color.white;

    public Color startColor {
      get => m_StartColor;
      set => m_StartColor = value;
    }

    [SerializeField]
    private Color m_EndColor = Color.white;

    public Color endColor {
      get => m_EndColor;
      set => m_EndColor = value;
    }

    public void SetPosition(int index, Vector3 position) {
      _positions[index] = position;
    }

    public void SetPositions(Vector3[] positions) {
      System.Array.Copy(positions, _positions, System.Math.Min(positions.Length, _positions.Length));
    }

    public int GetPositions(Vector3[] positions) {
      int count = System.Math.Min(positions.Length, _positions.Length);
      System.Array.Copy(_positions, positions, count);
      return count;
    }

    public void SetVertexCount(int count) {
      positionCount = count;
    }

    public void SetWidth(float start, float end) {
      m_StartWidth = start;
      m_EndWidth = end;
    }
  }

  public sealed class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
      return new Sprite { texture = texture, rect = rect, pivot = pivot };
    }
  }
}

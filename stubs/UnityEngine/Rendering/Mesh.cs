// Stand-in for the engine's meshes: a Mesh really holds its vertices, normals, uvs and the indices of
// its submeshes; nothing is uploaded to a GPU.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  /// <summary>
  /// Meshes kept wholly in memory: vertex, normal and uv lists plus one index array per submesh,
  /// where the triangles property joins all submeshes and RecalculateNormals and RecalculateBounds
  /// work from these lists.
  /// </summary>
  public enum MeshTopology {
    Triangles = 0,
    Quads = 2,
    Lines = 3,
    LineStrip = 4,
    Points = 5
  }

  public sealed class Mesh : Object {
    private List<Vector3> _vertices = new List<Vector3>();
    private List<Vector3> _normals = new List<Vector3>();
    private List<Vector2> _uvs = new List<Vector2>();
    private readonly List<int[]> _indices = new List<int[]> { new int[0] };

    public Vector3[] vertices {
      get => _vertices.ToArray();
      set => _vertices = new List<Vector3>(value);
    }

    public Vector3[] normals {
      get => _normals.ToArray();
      set => _normals = new List<Vector3>(value);
    }

    public Vector2[] uv {
      get => _uvs.ToArray();
      set => _uvs = new List<Vector2>(value);
    }

    /// <summary>The indices of all submeshes.</summary>
    public int[] triangles {
      get => _indices.SelectMany(i => i).ToArray();
      set {
        _indices.Clear();
        _indices.Add((int[])value.Clone());
      }
    }

    public Bounds bounds { get; set; }

    public void Clear(bool keepVertexLayout = true) {
      _vertices.Clear();
      _normals.Clear();
      _uvs.Clear();
      _indices.Clear();
      _indices.Add(new int[0]);
      bounds = default(Bounds);
    }

    public void MarkDynamic() { }

    public void UploadMeshData(bool markNoLongerReadable) { }

    public void SetVertices(List<Vector3> inVertices) => _vertices = new List<Vector3>(inVertices);

    public void SetNormals(List<Vector3> inNormals) => _normals = new List<Vector3>(inNormals);

    /// <summary>Only the first uv channel is kept.</summary>
    public void SetUVs(int channel, List<Vector2> uvs) {
      if (channel == 0) {
        _uvs = new List<Vector2>(uvs);
      }
    }

    public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);

    public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);

    /// <summary>
    /// The list grows to reach any submesh and the topology is dropped, unlike Unity, which refuses
    /// a submesh index past subMeshCount and keeps the topology.
    /// </summary>
    public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
      while (_indices.Count <= submesh) {
        _indices.Add(new int[0]);
      }
      _indices[submesh] = (int[])indices.Clone();
    }

    public void GetVertices(List<Vector3> vertices) {
      vertices.Clear();
      vertices.AddRange(_vertices);
    }

    public void GetNormals(List<Vector3> normals) {
      normals.Clear();
      normals.AddRange(_normals);
    }

    public void GetUVs(int channel, List<Vector2> uvs) {
      uvs.Clear();
      if (channel == 0) {
        uvs.AddRange(_uvs);
      }
    }

    public int[] GetIndices(int submesh) => (int[])_indices[submesh].Clone();

    /// <summary>Each vertex gets the normalized sum of the normals of the triangles it is in.</summary>
    public void RecalculateNormals() {
      var sums = new Vector3[_vertices.Count];
      int[] all = triangles;
      for (int i = 0; i + 2 < all.Length; i += 3) {
        Vector3 a = _vertices[all[i]];
        Vector3 normal = Vector3.Cross(_vertices[all[i + 1]] - a, _vertices[all[i + 2]] - a);
        sums[all[i]] += normal;
        sums[all[i + 1]] += normal;
        sums[all[i + 2]] += normal;
      }
      _normals = sums.Select(n => n.normalized).ToList();
    }

    public void RecalculateBounds() {
      if (_vertices.Count == 0) {
        bounds = default(Bounds);
        return;
      }
      var result = new Bounds(_vertices[0], Vector3.zero);
      foreach (Vector3 vertex in _vertices) {
        result.Encapsulate(vertex);
      }
      bounds = result;
    }
  }
}

/*
 * Gathers face data from repeated AddFace calls into four parallel lists, then turns everything
 * gathered into a single Mesh when CreateMesh runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Collects faces and turns them into one Mesh. Each face brings its own vertices, and its
    /// indices count from 0 within the face.
    /// </summary>
    public class ProceduralMeshGenerator {
        private readonly MeshTopology _topology;
        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Vector3> _normals = new List<Vector3>();
        private readonly List<Vector2> _uvs = new List<Vector2>();
        private readonly List<int> _indices = new List<int>();

        public ProceduralMeshGenerator(MeshTopology topology) {
            _topology = topology;
        }

        public void AddFace(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] indices) {
            // Vertices already stored become the base for this face's indices. For example, if 4
            // vertices came before, this face's index 2 becomes 6.
            int offset = _vertices.Count;
            _vertices.AddRange(vertices);
            // Normals and UVs are paired with vertices by position in the lists, so each face must
            // pass as many of each as it passes vertices.
            _normals.AddRange(normals);
            _uvs.AddRange(uvs);
            foreach (int index in indices)
                _indices.Add(offset + index);
        }

        public Mesh CreateMesh() {
            // The lists are never cleared, so a second call returns a new mesh that still holds
            // every face added before the first call.
            var mesh = new Mesh();
            mesh.SetVertices(_vertices);
            mesh.SetNormals(_normals);
            mesh.SetUVs(0, _uvs);
            mesh.SetIndices(_indices.ToArray(), _topology, 0);
            return mesh;
        }
    }
}

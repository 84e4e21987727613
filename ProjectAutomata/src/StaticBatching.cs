using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Draws many static objects without a GameObject each. An owner registers the meshes of a
    /// visualization prefab with a world matrix; entries are grouped per mesh region and per mesh
    /// and material, and UpdateAllRegions rebuilds the matrix lists of the regions that changed,
    /// which are then drawn instanced every frame.
    /// </summary>
    public class StaticBatching : ManagerBehaviour<StaticBatching> {
        const int MAX_INSTANCES_PER_DRAW = 1023;

        class Part {
            public Mesh mesh;
            public Material material;
            public Matrix4x4 matrix;
        }

        class Batch {
            public Mesh mesh;
            public Material material;
            public readonly List<Matrix4x4> matrices = new List<Matrix4x4>();
        }

        private readonly Dictionary<GameObject, List<Part>> _objects = new Dictionary<GameObject, List<Part>>();
        private readonly Dictionary<GameObject, int> _objectRegions = new Dictionary<GameObject, int>();
        private readonly Dictionary<int, List<Batch>> _regionBatches = new Dictionary<int, List<Batch>>();
        private readonly HashSet<int> _dirtyRegions = new HashSet<int>();
        private readonly List<Matrix4x4> _drawBuffer = new List<Matrix4x4>(MAX_INSTANCES_PER_DRAW);

        /// <summary>
        /// Takes every MeshFilter of the visualization (with its MeshRenderer's material), placed
        /// by worldMatrix times the filter's own matrix in the prefab; the owner's position picks
        /// the region.
        /// </summary>
        public void RegisterObject(GameObject owner, GameObject visualization, Matrix4x4 worldMatrix) {
            var parts = new List<Part>();
            var filters = ListPool<MeshFilter>.Get();
            visualization.GetComponentsInChildren(filters);
            foreach (MeshFilter filter in filters) {
                var meshRenderer = filter.GetComponent<MeshRenderer>();
                if (!filter.sharedMesh || !meshRenderer)
                    continue;

                parts.Add(new Part {
                    mesh = filter.sharedMesh,
                    material = meshRenderer.sharedMaterial,
                    matrix = worldMatrix * filter.transform.localToWorldMatrix
                });
            }
            ListPool<MeshFilter>.Return(filters);

            Vector3 position = owner.transform.position;
            Tile.GetRegionForTile(Mathf.Clamp(Mathf.RoundToInt(position.x), 0, World.Size - 1),
                Mathf.Clamp(Mathf.RoundToInt(position.z), 0, World.Size - 1), out int rx, out int ry);
            int region = Tile.GetRegionIndex(rx, ry);

            _objects[owner] = parts;
            _objectRegions[owner] = region;
            _dirtyRegions.Add(region);
        }

        public void UpdateObject(GameObject owner, GameObject visualization, Matrix4x4 worldMatrix) {
            DeleteObject(owner);
            RegisterObject(owner, visualization, worldMatrix);
        }

        public void DeleteObject(GameObject owner) {
            if (!_objectRegions.TryGetValue(owner, out int region))
                return;

            _objects.Remove(owner);
            _objectRegions.Remove(owner);
            _dirtyRegions.Add(region);
        }

        /// <summary>
        /// Rebuilds the draw lists of the regions whose objects changed since the last call.
        /// </summary>
        public void UpdateAllRegions() {
            if (_dirtyRegions.Count == 0)
                return;

            foreach (int region in _dirtyRegions)
                _regionBatches.Remove(region);

            foreach (KeyValuePair<GameObject, List<Part>> kvp in _objects) {
                int region = _objectRegions[kvp.Key];
                if (!_dirtyRegions.Contains(region))
                    continue;

                if (!_regionBatches.TryGetValue(region, out List<Batch> batches))
                    _regionBatches.Add(region, batches = new List<Batch>());
                foreach (Part part in kvp.Value) {
                    Batch batch = batches.Find(b => b.mesh == part.mesh && b.material == part.material);
                    if (batch == null)
                        batches.Add(batch = new Batch { mesh = part.mesh, material = part.material });
                    batch.matrices.Add(part.matrix);
                }
            }

            _dirtyRegions.Clear();
        }

        private void Update() {
            foreach (List<Batch> batches in _regionBatches.Values) {
                foreach (Batch batch in batches) {
                    for (int start = 0; start < batch.matrices.Count; start += MAX_INSTANCES_PER_DRAW) {
                        _drawBuffer.Clear();
                        for (int i = start; i < batch.matrices.Count && i < start + MAX_INSTANCES_PER_DRAW; i++)
                            _drawBuffer.Add(batch.matrices[i]);
                        Graphics.DrawMeshInstanced(batch.mesh, 0, batch.material, _drawBuffer, null);
                    }
                }
            }
        }
    }
}

/*
 * Tracks registered CullObjects, giving each one a pooled CullEntry that wraps a Unity
 * CullingGroup with a single bounding sphere. Each Update, a Burst job reads every registered
 * transform in parallel and computes the world position of the object's offset. That position is
 * written into the entry's sphere, and the CullingGroup reports visibility changes through a
 * callback. Three containers (_objects, _offsets, _transformAccess) stay index-aligned; the index
 * Register returns is stored on the object, and swap-back removal rewrites the index of the object
 * that moved. Per-frame visibility of each CullGroupDefinition is also derived from the locked
 * camera's zoom.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace ProjectAutomata {
    public class CullManager : ManagerBehaviour<CullManager> {
        public Camera camera;
        /// <summary>
        /// Holds entries from unregistered objects; their CullingGroups stay allocated but
        /// disabled, ready for reuse.
        /// </summary>
        private readonly Stack<CullEntry> _pool = new Stack<CullEntry>();
        private readonly List<CullEntry> _objects = new List<CullEntry>();

        private List<CullGroupDefinition> _cullGroups = new List<CullGroupDefinition>();
        /// <summary>
        /// Keyed by every CullGroupDefinition asset; values are rewritten each frame in
        /// UpdateCullGroups.
        /// </summary>
        private Dictionary<CullGroupDefinition, bool> _cullGroupVisibility = new Dictionary<CullGroupDefinition, bool>();

        private NativeList<Vector3> _offsets;
        private TransformAccessArray _transformAccess;

        /// <summary>
        /// Every group starts hidden until the first Update compares it against the zoom.
        /// </summary>
        protected override void InitializeSingletonInstance() {
            base.InitializeSingletonInstance();

            List<CullGroupDefinition> cullGroups = GameData.instance.GetAssets<CullGroupDefinition>();
            foreach (CullGroupDefinition def in cullGroups) {
                _cullGroups.Add(def);
                _cullGroupVisibility.Add(def, false);
            }
        }

        /// <summary>
        /// Disposes the native containers and the CullingGroup of every entry, both pooled and
        /// active.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            
            if (_transformAccess.isCreated) {
                _transformAccess.Dispose();
            }
            
            if (_offsets.IsCreated) {
                _offsets.Dispose();
            }
            
            foreach (CullEntry entry in _pool) {
                entry.Dispose();
            }
            
            foreach(CullEntry entry in _objects) {
                entry.Dispose();
            }
        }

        /// <summary>
        /// Runs on the first Update. Register refuses objects until then, so the loop normally
        /// finds no entries to copy.
        /// </summary>
        private void InitializeNative() {
            _transformAccess = new TransformAccessArray(_objects.Count);
            _offsets = new NativeList<Vector3>(_objects.Count, Allocator.Persistent);

            foreach (CullEntry entry in _objects) {
                _transformAccess.Add(entry.cullObject.transform);
                _offsets.Add(entry.cullObject.offset);
            }
        }

        /// <summary>
        /// Returns -1 and registers nothing until the first Update has created the native
        /// containers; a caller that got -1 must register again later, for example through
        /// CullObject.ReRegister.
        /// </summary>
        public int Register(CullObject obj) {
            if (!_transformAccess.isCreated) {
                return -1;
            }
            
            // A reused entry keeps its CullingGroup and camera; a new one creates a CullingGroup
            // bound to this manager's camera.
            CullEntry entry = _pool.Count > 0 ? _pool.Pop() : new CullEntry(camera);
            // The count before adding is the slot the entry takes in all three containers, keeping
            // them aligned.
            int index = _objects.Count;

            entry.enabled = true;
            entry.SetCullObject(obj);
            _objects.Add(entry);

            if (_offsets.IsCreated) {
                _offsets.Add(entry.cullObject.offset);
            }

            if (_transformAccess.isCreated) {
                _transformAccess.Add(obj.transform);
            }

            obj.SetCullIndex(index);
            return index;
        }

        /// <summary>
        /// Example with five objects, removing index 1: entry 4 moves into slot 1 in all three
        /// containers, and its object's cull index becomes 1. Removing the last index moves
        /// nothing, and the final check skips the reindex.
        /// </summary>
        public void UnRegister(int index) {
            if(!_transformAccess.isCreated || index < 0 || index >= _objects.Count) {
                return;
            }

            CullEntry obj = _objects[index];
            // The removed object's index becomes -1, so lookups and later UnRegister calls for it
            // are rejected.
            obj.cullObject.SetCullIndex(-1);
            obj.cullObject = null;
            // Disabling the pooled CullingGroup stops its visibility callbacks until the entry is
            // reused.
            obj.enabled = false;

            _pool.Push(obj);

            if (_offsets.IsCreated) {
                _offsets.RemoveAtSwapBack(index);
            }

            if (_transformAccess.isCreated) {
                _transformAccess.RemoveAtSwapBack(index);
            }

            int last = _objects.Count - 1;
            _objects[index] = _objects[last];
            _objects.RemoveAt(last);

            if (index < _objects.Count) {
                _objects[index].cullObject.SetCullIndex(index);
            }
        }

        private void Update() {
            if (!_transformAccess.isCreated) {
                InitializeNative();
            }
            
            UpdateCullGroups();
            
            // The positions buffer is TempJob memory, freed in finally even if scheduling or
            // completion throws.
            NativeArray<Vector3> offsets = _offsets.AsArray();
            NativeArray<Vector3> positions = new NativeArray<Vector3>(_objects.Count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            try {
                JobHandle job = new TransformAccessJob(offsets, positions).Schedule(_transformAccess);
                // Completes at once, so positions are ready to copy into the bounding spheres in
                // this same frame.
                job.Complete();
                for (int i = 0; i < positions.Length; i++) {
                    // The setter writes into the sphere array handed to the CullingGroup, which is
                    // how the new position reaches culling.
                    _objects[i].position = positions[i];
                }
            } finally {
                positions.Dispose();
            }
        }

        private void UpdateCullGroups() {
            float zoom = GetZoom();

            foreach (CullGroupDefinition cullGroup in _cullGroups) {
                float maxZoom = cullGroup.maxNormalizedZoom;
                
                // Strict comparison: with maxNormalizedZoom 0.5, zoom 0.3 makes the group visible
                // and zoom 0.5 hides it. A non-locked camera reports zoom 0, so every group with a
                // threshold above 0 counts as visible.
                _cullGroupVisibility[cullGroup] = maxZoom > zoom;    
            }
        }

        private float GetZoom() {
            LockedCameraMode mode = CameraManager.instance.activeMode as LockedCameraMode;
            if (!mode) {
                return 0;
            }

            return mode.normalizedZoom;
        }

        [BurstCompile]
        private struct TransformAccessJob : IJobParallelForTransform {
            [ReadOnly]
            private NativeArray<Vector3> offsets;
            private NativeArray<Vector3> positions;

            public TransformAccessJob(NativeArray<Vector3> offsets, NativeArray<Vector3> positions) {
                this.positions = positions;
                this.offsets = offsets;
            }

            /// <summary>
            /// The offset is rotated by the transform but not scaled. For example, offset (0,1,0)
            /// on a transform at (2,0,0) turned 90° about Z gives (2,0,0) + (-1,0,0) = (1,0,0).
            /// </summary>
            public void Execute(int index, TransformAccess transform) {
                Quaternion rotation = transform.rotation;
                Vector3 position = transform.position;
                positions[index] = position + rotation * offsets[index];
            }
        }

        /// <summary>
        /// The slot must still belong to this object, since indices move on removal; otherwise the
        /// result is Vector3.zero.
        /// </summary>
        public Vector3 GetPosition(ICullObject obj) {
            if (obj.cullIndex < 0 || _objects[obj.cullIndex].cullObject != obj) {
                return Vector3.zero;
            }

            return _objects[obj.cullIndex].position;
        }

        public bool IsVisible(ICullObject obj) {
            if (obj.cullIndex < 0 || _objects[obj.cullIndex].cullObject != obj) {
                return false;
            }

            return _objects[obj.cullIndex].isCullingGroupVisible;
        }

        public bool IsVisible(CullGroupDefinition groupDefinition) {
            // A null group, or one not loaded at startup, counts as visible.
            return !groupDefinition || !_cullGroupVisibility.TryGetValue(groupDefinition, out bool value) || value;
        }

        public bool HasCullObject(ICullObject obj) {
            return obj.cullIndex >= 0 && _objects[obj.cullIndex].cullObject == obj;
        }

        /// <summary>
        /// Pairs one CullObject with a CullingGroup whose single bounding sphere lives in
        /// boundingSpheres[0].
        /// </summary>
        private class CullEntry : IDisposable {
            public CullObject cullObject;

            public bool enabled {
                get => cullingGroup.enabled;
                set => cullingGroup.enabled = value;
            }

            public Vector3 position {
                get => boundingSpheres[0].position;
                set => boundingSpheres[0].position = value;
            }

            public bool isCullingGroupVisible;
            
            private readonly CullingGroup cullingGroup;
            private BoundingSphere[] boundingSpheres = new BoundingSphere[1];
            
            public CullEntry(Camera camera) {
                cullingGroup = new CullingGroup {
                    targetCamera = camera,
                    onStateChanged = OnStateChanged
                };
                cullingGroup.SetBoundingSpheres(boundingSpheres);
            }

            public void SetCullObject(CullObject cullObject) {
                this.cullObject = cullObject;
                boundingSpheres[0].radius = cullObject.radius;
                // Visibility is read once here because the callback only fires on later state
                // changes.
                isCullingGroupVisible = cullingGroup.IsVisible(0);
            }

            private void OnStateChanged(CullingGroupEvent sphere) {
                isCullingGroupVisible = sphere.isVisible;
            }

            public void Dispose() {
                cullingGroup.Dispose();
            }
        } 
    }
}

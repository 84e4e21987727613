using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using UnityEngine;

using IO = System.IO;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    public class AssetLoader : MonoBehaviour {
        private readonly Dictionary<string, Object> _nameMap = new Dictionary<string, Object>();
        private readonly List<string> _loadQueue = new List<string>();

        /// <summary>
        /// A list of all the names of loaded assets.
        /// </summary>
        public List<string> assetNames => _nameMap.Keys.ToList();

        [SerializeField] private List<AssetManifest> _assetManifests;

        /// <summary>
        /// Loads asset files and caches the resulting objects.
        /// </summary>
        public void LoadAssets() {
            var stopwatch = Stopwatch.StartNew();

            // Clearing first makes repeated calls rebuild the map from scratch instead of
            // colliding with earlier entries.
            _nameMap.Clear();
            _loadQueue.Clear();

            foreach (AssetManifest manifest in _assetManifests) {
                if (DlcManager.CanLoadManifest(manifest)) {
                    foreach (Object asset in manifest.assets) {
                        // The first asset with a name wins; later duplicates are skipped and
                        // logged, so manifest order decides priority.
                        if (_nameMap.ContainsKey(asset.name)) {
                            Type type = asset.GetType();
                            Debug.LogError($"Asset name collision '{asset.name}' ({type.FullName}). The " +
                                           $"asset will not be loaded from {manifest.name}");
                        }
                        else {
                            _nameMap.Add(asset.name, asset);
                        }
                    }
                }
            }

            stopwatch.Stop();
            Debug.Log($"Loading assets took {stopwatch.Elapsed.TotalSeconds:0.000} seconds.");
        }

        /// <summary>
        /// Adds a path to a load queue.
        /// Load queue will be cleared after FlushQueue is called.
        /// </summary>
        /// <param name="path">Path to add to queue</param>
        public void QueueLoad(string path) {
            _loadQueue.Add(path);
        }

        /// <summary>
        /// Flushes the load queue by loading objects from it.
        /// Paths are loaded in the load order of their asset loaders.
        /// Will clear the load queue afterwards.
        /// </summary>
        public void FlushQueue() {
            // Sorting by loader order lets loaders that other loaders depend on run first; paths
            // with equal order keep their queue order.
            foreach (var path in _loadQueue.OrderBy(AssetLoaderRegistry.GetLoadOrder)) {
                Load(path);
            }

            _loadQueue.Clear();
        }

        private void Load(string path) {
            try {
                var preAlloc = ListPool<Object>.Get();
                var loader = AssetLoaderRegistry.GetLoaderFor(System.IO.Path.GetExtension(path)
                                                                  .Replace(".", string.Empty));

                if (loader == null) {
                    Debug.LogError($"No loader found for asset {path}");
                    // The pooled list is handed back on this early return too; it is only lost
                    // when an exception occurs.
                    ListPool<Object>.Return(preAlloc);
                    return;
                }

                loader.Load(path, preAlloc);

                foreach (var @object in preAlloc) {
                    // Dictionary.Add throws on a name already in the map, which the catch below
                    // logs and rethrows.
                    _nameMap.Add(@object.name, @object);
                }

                ListPool<Object>.Return(preAlloc);
            }
            catch (Exception ex) {
                Debug.LogError($"Error parsing asset file {path}");
                Debug.LogException(ex);

                // Rethrows after logging, so one bad asset file aborts the whole flush.
                throw;
            }
        }

        /// <summary>
        /// Returns an object with a specific name. Returns null if no such object was found.
        /// </summary>
        public T GetObject<T>(string name) where T : Object {
            if (_nameMap.TryGetValue(name, out var asset)) {
                // A hard cast, so asking for the wrong type throws rather than returning null.
                return (T) asset;
            }

            Debug.LogError($"Asset not found: '{name}'.");
            return null;
        }

        /// <summary>
        /// Checks if there's an object with a given name.
        /// </summary>
        public bool HasObject(string name) => _nameMap.ContainsKey(name);

        /// <summary>
        /// Checks if there's an object of type T with a given name.
        /// </summary>
        public bool HasObject<T>(string name) where T : Object => _nameMap.TryGetValue(name, out var asset) && asset is T;
    }
}

/*
 * Central registry of game data assets, loaded from Resources and split into a common manifest
 * plus further manifests. The public enable methods gate those further manifests behind DlcManager
 * checks. instance clones the loaded asset and every manifest, then builds a fresh runtime
 * manifest holding the common assets and whichever others get enabled. editorInstance instead
 * initializes the loaded asset itself with every manifest enabled. All asset queries delegate to
 * the runtime manifest, so Initialize must have run before any lookup. InvalidateRuntimeData
 * destroys the runtime manifests and the clone, so the next access to instance rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/GDB", fileName = "GDB")]
    public class GameData : ScriptableObject, IGameDataSource
    {
        /// <summary>
        /// Resources-relative path without extension: Resources.Load looks for an asset named GDB
        /// inside a GDB folder under a Resources directory.
        /// </summary>
        private const string GDB_ASSET_PATH = "GDB/GDB";

        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name "manifests" still load
        /// into _manifests.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("manifests")]
        private List<GameDataManifest> _manifests = new List<GameDataManifest>();

        /// <summary>
        /// _asset is the loaded source. _runtimeInstance is its clone, built lazily by instance and
        /// dropped by InvalidateRuntimeData.
        /// </summary>
        private static GameData _asset;
        private static GameData _runtimeInstance;

        /// <summary>
        /// Merged into every runtime manifest by Initialize. The enable and disable methods refuse
        /// it, and the loops over _manifests skip it wherever it appears there.
        /// </summary>
        public GameDataManifest commonManifest;
        /// <summary>
        /// The merged set every query reads. It is created by Initialize, null before that, and
        /// nulled again by invalidation or CleanUp.
        /// </summary>
        private GameDataManifest _runtimeManifest;

        /// <summary>
        /// Initializes the source asset rather than a clone, enabling every manifest through
        /// EnableManifestInternal, which has no ownership check. Later calls reuse the existing
        /// runtime manifest because Initialize then does nothing.
        /// </summary>
        public static GameData editorInstance
        {
            get
            {
                if (!EnsureAsset()) return null;
                _asset.Initialize(true);
                return _asset;
            }
        }

        public static GameData instance
        {
            get
            {
                // If the asset still isn't set, take our chances and give up.
                if (!EnsureAsset()) return null;

                // Does a runtime instance exist?
                if (_runtimeInstance == null)
                {
                    // If not, clone the source asset...
                    _runtimeInstance = _asset.Clone();

                    // ...and then initialize.
                    _runtimeInstance.Initialize(false);
                }

                // Return the runtime instance.
                return _runtimeInstance;
            }
        }

        /// <summary>
        /// Wraps the runtime manifest's asset list in a new ReadOnlyList on each access.
        /// </summary>
        public ReadOnlyList<UnityEngine.Object> assets => new ReadOnlyList<UnityEngine.Object>(_runtimeManifest.assets);

        /// <summary>
        /// Returns null and logs an error when the asset cannot be loaded. _asset stays null in
        /// that case, so the load is retried on the next call.
        /// </summary>
        private static GameData EnsureAsset()
        {
            // If the asset still isn't set, fetch it from the resources.
            if (_asset == null)
            {
                _asset = Resources.Load<GameData>(GDB_ASSET_PATH);

                if (_asset == null)
                {
                    Debug.LogError("FATAL ERROR! GameData asset not found!");
                    return null;
                }
            }

            return _asset;
        }

        public static void InvalidateRuntimeData()
        {
            EnsureAsset();

            // Unity's bool conversion covers both a missing asset and a runtime manifest created
            // only by editorInstance. Nulling both references makes a second call do nothing.
            if (_asset && _asset._runtimeManifest)
            {
                DestroyImmediate(_asset._runtimeManifest);
                _asset._runtimeManifest = null;
            }

            if (_runtimeInstance != null)
            {
                _runtimeInstance.CleanUp();
                _runtimeInstance = null;
            }
        }

        [ContextMenu("Invalidate Runtime Data")]
        public void InvalidateRuntimeDataMenuItem()
        {
            InvalidateRuntimeData();
        }

        /// <summary>
        /// Ownership is checked here, before EnableManifestInternal's common and unknown checks.
        /// Enabling a manifest that is already enabled calls Merge on it again.
        /// </summary>
        public void EnableManifest(GameDataManifest manifest)
        {
            if (!DlcManager.CanLoadManifest(manifest))
            {
                Debug.LogError("Attempted to enable manifest without owning DLC. Manifest will _NOT_ be loaded.");
                return;
            }

            EnableManifestInternal(manifest);
        }


        /// <summary>
        /// Skips the DlcManager check. Among the shown callers, only EnableAllManifests reaches it
        /// without passing through EnableManifest.
        /// </summary>
        private void EnableManifestInternal(GameDataManifest manifest)
        {
            if (commonManifest == manifest)
            {
                Debug.LogError("Attempted to enable the common GDB manifest. The common manifest is always enabled.");
                return;
            }

            if (!_manifests.Contains(manifest))
            {
                Debug.LogError("Attempted to enable unknown manifest. Manifest will _NOT_ be loaded.");
                return;
            }

            _runtimeManifest.Merge(manifest);
        }

        /// <summary>
        /// Populates this GDB's runtime manifest with all assets from all manifests owned by the player.
        /// This is destructive of the runtime manifest.
        /// </summary>
        public void EnableAllOwnedManifests()
        {
            // Deregisters every non-common manifest's assets first, so only owned manifests are
            // merged back. The ownership test is repeated inside EnableManifest.
            DisableAllManifests();

            foreach (var m in _manifests)
            {
                if (m == commonManifest) continue;
                if (DlcManager.CanLoadManifest(m))
                {
                    EnableManifest(m);
                }
            }
        }

        /// <summary>
        /// The same reset-then-merge as EnableAllOwnedManifests, but through
        /// EnableManifestInternal, so ownership is not checked. Initialize(true) is its caller.
        /// </summary>
        private void EnableAllManifests()
        {
            DisableAllManifests();

            foreach (var m in _manifests)
            {
                if (m != commonManifest)
                {
                    EnableManifestInternal(m);
                }
            }
        }

        /// <summary>
        /// Module ownership is checked once, up front. Each manifest whose gameModule matches must
        /// still pass EnableManifest's own per-manifest check.
        /// </summary>
        public void EnableGameModuleManifests(GameModule module)
        {
            if (!DlcManager.CanLoadGameModule(module))
            {
                Debug.LogError("Attempted to enable module without owning DLC.");
                return;
            }

            instance.DisableAllManifests();

            foreach (var m in _manifests)
            {
                // Ignore non game module manifests.
                if (m == commonManifest || m.gameModule != module) continue;

                EnableManifest(m);
            }
        }

        /// <summary>
        /// Removes the manifest's assets from the runtime manifest one at a time. An unknown
        /// manifest draws only a warning and is still processed.
        /// </summary>
        public void DisableManifest(GameDataManifest manifest)
        {
            if (commonManifest == manifest)
            {
                Debug.LogError("Attempted to disable the common GDB manifest. The common manifest cannot be disabled.");
                return;
            }

            if (!_manifests.Contains(manifest))
            {
                Debug.LogWarning("Disabling unknown manifest. This may lead to unexpected consequences.");
            }

            foreach (var asset in manifest.assets)
            {
                _runtimeManifest.DeRegisterAsset(asset);
            }
        }

        public void DisableAllManifests()
        {
            foreach (var m in _manifests)
            {
                // Skipped because disabling the common manifest would only log an error.
                if (m == commonManifest) continue;

                DisableManifest(m);
            }
        }

        /// <summary>
        /// Builds the runtime manifest only once. A second call does nothing, even with a different
        /// enableAllManifests, until InvalidateRuntimeData or CleanUp nulls _runtimeManifest.
        /// </summary>
        public void Initialize(bool enableAllManifests)
        {
            // Only initialize if we have no runtime manifest.
            if (_runtimeManifest == null)
            {
                _runtimeManifest = ScriptableObject.CreateInstance<GameDataManifest>();

                // Merge the common manifest into our runtime manifest.
                if (commonManifest != null) _runtimeManifest.Merge(commonManifest);

                if (enableAllManifests) EnableAllManifests();
            }
        }

        /// <summary>
        /// Destroys every manifest in _manifests, then the runtime manifest, and finally this
        /// object. InvalidateRuntimeData calls it on the clone, whose manifests are copies made by
        /// Clone.
        /// </summary>
        private void CleanUp()
        {
            commonManifest = null;

            // Cleanup each manifest
            foreach (var m in _manifests)
            {
                DestroyImmediate(m);
            }

            _manifests.Clear();

            if (_runtimeManifest != null)
            {
                DestroyImmediate(_runtimeManifest);
                _runtimeManifest = null;
            }

            DestroyImmediate(this);
        }

        public void RegisterAssetWithCommonManifest(UnityEngine.Object asset)
        {
            commonManifest.RegisterAsset(asset);
        }

        /// <summary>
        /// Writes to both manifests, because the runtime manifest is a separate object created by
        /// Initialize rather than a view of the common one.
        /// </summary>
        public void RegisterModAsset(UnityEngine.Object asset)
        {
            commonManifest.RegisterAssetNameOnly(asset);
            _runtimeManifest.RegisterAssetNameOnly(asset);
        }

        /// <summary>
        /// Flushes each stored manifest and then the runtime manifest, which keeps entries of its
        /// own.
        /// </summary>
        public void FlushNameOnlyObjects()
        {
            foreach (var manifest in _manifests)
            {
                manifest.FlushNameOnlyObjects();
            }

            _runtimeManifest.FlushNameOnlyObjects();
        }

        /// <summary>
        /// Touches only the manifests in _manifests; _runtimeManifest is a separate object and is
        /// left as it is.
        /// </summary>
        public void DeRegisterAsset(UnityEngine.Object asset)
        {
            foreach (var manifest in _manifests)
            {
                manifest.DeRegisterAsset(asset);
            }
        }

        public ReadOnlyList<UnityEngine.Object> GetAssetsRO(Type type)
        {
            return _runtimeManifest.GetAssetsRO(type);
        }

        public ReadOnlyList<UnityEngine.Object> GetAssetsRO(Type type, string groupName)
        {
            return _runtimeManifest.GetAssetsRO(type, groupName);
        }

        public ReadOnlyList<UnityEngine.Object> GetAssetsRO(DataCategory category)
        {
            return _runtimeManifest.GetAssetsRO(category);
        }

        public List<UnityEngine.Object> GetAssets(Type type, List<UnityEngine.Object> preAlloc = null)
        {
            return _runtimeManifest.GetAssets(type, preAlloc);
        }

        public List<T> GetAssets<T>(List<T> preAlloc = null) where T : UnityEngine.Object
        {
            return _runtimeManifest.GetAssets<T>(preAlloc);
        }

        public List<UnityEngine.Object> GetAssets(Type type, string groupName, List<UnityEngine.Object> preAlloc = null)
        {
            return _runtimeManifest.GetAssets(type, groupName, preAlloc);
        }

        public List<T> GetAssets<T>(string groupName, List<T> preAlloc = null) where T : UnityEngine.Object
        {
            return _runtimeManifest.GetAssets<T>(groupName, preAlloc);
        }

        public List<T> GetAssets<T>(DataCategory category, List<T> preAlloc = null) where T : UnityEngine.Object,
            IGameDataObject
        {
            return _runtimeManifest.GetAssets<T>(category, preAlloc);
        }

        public UnityEngine.Object GetAsset(Type type, string name)
        {
            return _runtimeManifest.GetAsset(type, name);
        }

        public T GetAsset<T>(string name) where T : UnityEngine.Object
        {
            return _runtimeManifest.GetAsset<T>(name);
        }

        public UnityEngine.Object GetAsset(int instanceId)
        {
            return _runtimeManifest.GetAsset(instanceId);
        }

        public T GetAsset<T>(int instanceId) where T : UnityEngine.Object
        {
            return _runtimeManifest.GetAsset<T>(instanceId);
        }

        public UnityEngine.Object GetAsset(Type type, BinaryReader reader)
        {
            return _runtimeManifest.GetAsset(type, reader);
        }

        public T GetAsset<T>(BinaryReader reader) where T : UnityEngine.Object
        {
            return _runtimeManifest.GetAsset<T>(reader);
        }

        public bool TryGetAsset<T>(string name, out T asset) where T : UnityEngine.Object
        {
            return _runtimeManifest.TryGetAsset(name, out asset);
        }

        public bool TryGetAsset<T>(BinaryReader reader, out T asset) where T : UnityEngine.Object
        {
            return _runtimeManifest.TryGetAsset(reader, out asset);
        }

        /// <summary>
        /// Fills the given list, or one obtained from ListPool when preAlloc is null, and returns
        /// that same list.
        /// </summary>
        public List<Type> GetAssetTypes(List<Type> preAlloc = null)
        {
            ListPool<Type>.GetIfNull(ref preAlloc);

            _runtimeManifest.GetAssetTypes(preAlloc);

            return preAlloc;
        }

        public void UpdateAssetCategory<T>(T asset) where T : UnityEngine.Object, IGameDataObject
        {
            _runtimeManifest.UpdateAssetCategory(asset);
        }

        /// <summary>
        /// Forwards the loaded-data notification to the runtime manifest. Before Initialize there
        /// is none, and the call does nothing.
        /// </summary>
        public void OnGameDataLoaded()
        {
            _runtimeManifest?.OnGameDataLoaded();
        }

        /// <summary>
        /// Copies the GDB and each manifest, adding a _RuntimeInstance name suffix, so the runtime
        /// instance works on its own manifests. The clone starts without a runtime manifest because
        /// that private field is not serialized, which lets Initialize build one.
        /// </summary>
        private GameData Clone()
        {
            var suffix = "_RuntimeInstance";

            var clone = Instantiate(this);
            clone.name = name + suffix;

            if (commonManifest != null)
            {
                clone.commonManifest = Instantiate(commonManifest);
                clone.commonManifest.name = commonManifest.name + suffix;
            }

            // Instantiate copied references to the source manifests. Clearing the list before
            // refilling it keeps the clone from pointing at them.
            clone._manifests.Clear();

            foreach (var manifest in _manifests)
            {
                // The common manifest's single copy is reused wherever it appeared, so identity
                // checks such as m == commonManifest still hold on the clone.
                if (manifest == commonManifest)
                {
                    clone._manifests.Add(clone.commonManifest);
                }
                else
                {
                    var newManifest = Instantiate(manifest);
                    newManifest.name = manifest.name + suffix;
                    clone._manifests.Add(newManifest);
                }
            }

            return clone;
        }
    }
}

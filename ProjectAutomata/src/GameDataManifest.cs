/*
 * Indexes the inherited assets list of game data objects so they can be fetched by type, by group
 * and type, by category, by name within a type, or by id. Registration walks each asset's class
 * chain below MonoBehaviour, ScriptableObject and UnityEngine.Object, and files the asset under
 * every type in that chain, so a query for a base type also returns derived assets. Initialize
 * drops dead entries and registers the list, and RegisterAsset, DeRegisterAsset, Merge and
 * UpdateAssetCategory keep the maps in step afterwards. OnGameDataLoaded runs the load callbacks
 * in order and then builds the id map that GetAsset(int) reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Game Data Manifest")]
    public class GameDataManifest : AssetManifest, IGameDataSource
    {
        private const string STANDARD_GROUP_NAME = "STD";

        /// <summary>
        /// Assets whose entries are in the maps; it is checked first, so registering twice or
        /// deregistering an unknown asset changes nothing.
        /// </summary>
        private HashSet<Object> _registeredAssets = new HashSet<Object>();
        /// <summary>
        /// Every asset is stored under its own type and under each base type that DetectTypeMapping
        /// lists.
        /// </summary>
        private Dictionary<Type, List<Object>> _typeMap = new Dictionary<Type, List<Object>>();
        /// <summary>
        /// Maps a group name to a per-type map shaped like _typeMap; assets with no group name get
        /// the STD group, and an empty name puts them in no group.
        /// </summary>
        private Dictionary<string, Dictionary<Type, List<Object>>> _groupMap = new Dictionary<string, Dictionary<Type, List<Object>>>();
        /// <summary>
        /// Per-type name lookup; names are keys, so within one type, base types included, each name
        /// can belong to only one asset, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<Type, Dictionary<string, Object>> _nameMap = new Dictionary<Type, Dictionary<string, Object>>();
        private Dictionary<DataCategory, List<Object>> _categoryMap = new Dictionary<DataCategory, List<Object>>();

        /// <summary>
        /// Assets added by RegisterAssetNameOnly that stay here until FlushNameOnlyObjects
        /// registers them in full.
        /// </summary>
        private List<Object> _nameOnlyObjects = new List<Object>();

        /// <summary>
        /// Filled only by OnGameDataLoaded, keyed by AssetId for IGameDataAssetWithId assets and by
        /// Unity instance id for the rest.
        /// </summary>
        private Dictionary<int, Object> _instanceIdMap = new Dictionary<int, Object>();

        public bool Initialize()
        {
            int removedCount = 0;

            // Clean up assets that were deleted or have missing references.
            for (int i = assets.Count - 1; i >= 0; --i)
            {
                // Unity's bool conversion is false for destroyed or missing objects; walking from
                // the end means RemoveAt only shifts entries already checked.
                if (assets[i])
                    continue;

                assets.RemoveAt(i);
                ++removedCount;
            }

            if (removedCount > 0)
            {
                Debug.LogWarning(string.Format("{0} invalid assets in '{1}'. The manifest will be cleaned up.",
                    removedCount, name));

                // The maps are emptied so they are rebuilt from the pruned list below; when
                // nothing was removed they are kept, and RegisterAssetInternal skips assets
                // already in _registeredAssets.
                ClearRegisteredAssets();
            }

            foreach (Object asset in assets)
            {
                RegisterAssetInternal(asset);
            }

            return removedCount >= 0;
        }

        [ContextMenu("Sort Assets")]
        public void SortAssets()
        {
            // Orders by type name, then by asset name, both ignoring case; for example, two assets
            // of one type named "b" and "A" end up as "A", "b".
            assets.Sort(delegate(Object lhs, Object rhs)
            {
                Type lhsType = lhs.GetType();
                Type rhsType = rhs.GetType();

                int typeCompare = string.Compare(lhsType.Name, rhsType.Name, StringComparison.OrdinalIgnoreCase);
                if (typeCompare != 0) return typeCompare;

                return string.Compare(lhs.name, rhs.name, StringComparison.OrdinalIgnoreCase);
            });
        }

        public bool IsAssetRegistered(Object asset)
        {
            return _registeredAssets.Contains(asset);
        }

        public bool RegisterAsset(Object asset)
        {
            // An asset already in the list is not added again or registered, and false is
            // returned.
            if (assets.Contains(asset))
                return false;

            assets.Add(asset);
            return RegisterAssetInternal(asset);
        }

        /// <summary>
        /// Adds the asset to the list and the name map only, so GetAsset by name finds it but type,
        /// group and category queries do not, and it is not marked registered; no duplicate check
        /// is made.
        /// </summary>
        public void RegisterAssetNameOnly(Object asset)
        {
            assets.Add(asset);
            _nameOnlyObjects.Add(asset);

            List<Type> types = ListPool<Type>.Get();
            DetectTypeMapping(asset, types);

            foreach (Type type in types)
            {
                Utils.GetSafe(_nameMap, type).Add(asset.name, asset);
            }

            ListPool<Type>.Return(types);
        }

        public void FlushNameOnlyObjects()
        {
            // Each waiting asset is first taken out of the list and the name map, because
            // RegisterAsset refuses assets already in the list and adds names with Dictionary.Add,
            // which throws on a name that is already present.
            foreach (Object asset in _nameOnlyObjects)
            {
                assets.Remove(asset);

                List<Type> types = ListPool<Type>.Get();
                DetectTypeMapping(asset, types);

                foreach (Type type in types)
                {
                    Utils.GetSafe(_nameMap, type).Remove(asset.name);
                }

                ListPool<Type>.Return(types);

                RegisterAsset(asset);
            }

            _nameOnlyObjects.Clear();
        }

        public void DeRegisterAsset(Object asset)
        {
            // Only assets still in the list are removed from the maps.
            if (assets.Remove(asset))
            {
                DeRegisterAssetInternal(asset);
            }
        }

        public void OnGameDataLoaded()
        {
            // First pass: every IPreGameDataLoadedListener is called in list order, each in its
            // own try, so one failure is logged and the rest still run.
            foreach (Object asset in assets)
            {
                try
                {
                    (asset as IPreGameDataLoadedListener)?.OnPreGameDataLoaded();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            List<IGameDataLoadedListener> listeners = ListPool<IGameDataLoadedListener>.Get();

            try
            {
                foreach (Object asset in assets)
                {
                    IGameDataLoadedListener listener;
                    if ((listener = asset as IGameDataLoadedListener) != null)
                    {
                        listeners.Add(listener);
                    }
                }

                // Listeners run by ascending executionOrder; List.Sort is not stable, so listeners
                // with equal order have no fixed sequence.
                listeners.Sort(CompareListeners);

                foreach (var listener in listeners)
                {
                    try
                    {
                        listener.OnGameDataLoaded();
                    }
                    catch (Exception e)
                    {
                        // Names the failing listener by asset name or, for a listener that is not
                        // an Object, by its type name, before logging the exception.
                        Debug.LogError(string.Format("Exception thrown by '{0}':",
                            (listener as Object)?.name ?? listener.GetType().FullName));
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                // The pooled list is returned even if collecting or sorting throws.
                ListPool<IGameDataLoadedListener>.Return(listeners);
            }

            // The id map is rebuilt after the callbacks, so ids set during them are used; if two
            // assets share an id, the one later in the list wins.
            _instanceIdMap.Clear();
            foreach (Object asset in assets)
            {
                int id = asset is IGameDataAssetWithId assetWithId ? assetWithId.AssetId : asset.GetInstanceID();
                _instanceIdMap[id] = asset;
            }
        }

        /// <summary>
        /// Adds at most one error per list index, checked in this order: null or destroyed entry,
        /// then GameObject, then an entry that appears more than once. A duplicate is reported at
        /// each of its positions, so one asset at indexes 2 and 5 yields two errors.
        /// </summary>
        public void Validate(List<GameDataValidationError> errors)
        {
            for (int i = 0; i < assets.Count; ++i)
            {
                Object asset = assets[i];
                GameDataValidationError? err = null;

                if (!asset)
                {
                    err = new GameDataValidationError(GameDataValidationErrorType.ERROR, "Null reference found in GameData", i);
                }
                else if (asset is GameObject)
                {
                    err = new GameDataValidationError(GameDataValidationErrorType.WARNING, "GameObject found in GameData", i);
                }
                else if (assets.Count(x => x == asset) > 1)
                {
                    err = new GameDataValidationError(GameDataValidationErrorType.ERROR, "Duplicate asset found in GameData", i);
                }

                {
                    if (err != null)
                        errors.Add(err.Value);
                }
            }
        }

        /// <summary>
        /// Adds the other manifest's live assets; RegisterAsset skips those already in this list.
        /// </summary>
        public void Merge(GameDataManifest manifest)
        {
            foreach (Object asset in manifest.assets)
            {
                if (asset)
                {
                    RegisterAsset(asset);
                }
            }
        }

        private void ClearRegisteredAssets()
        {
            _registeredAssets.Clear();
            _typeMap.Clear();
            _groupMap.Clear();
            _nameMap.Clear();
            _categoryMap.Clear();
        }

        /// <summary>
        /// Files the asset under each of its types in the type, group and name maps, and under its
        /// category; returns false with no changes when it is already registered.
        /// </summary>
        private bool RegisterAssetInternal(Object asset)
        {
            if (!_registeredAssets.Add(asset))
            {
                // Asset was already registered, skipping.
                return false;
            }

            List<Type> types = null;
            // types is null here, so GetObjectMappingInfo takes a list from the pool; it is
            // returned below.
            GetObjectMappingInfo(asset, out string groupName, out DataCategory category, ref types);

            foreach (Type type in types)
            {
                Utils.GetSafe(_typeMap, type).Add(asset);
            }

            if (!string.IsNullOrEmpty(groupName))
            {
                foreach (Type type in types)
                {
                    Utils.GetSafe(Utils.GetSafe(_groupMap, groupName), type).Add(asset);
                }
            }

            foreach (Type type in types)
            {
                // Dictionary.Add throws if another asset of this type, or of a shared base type,
                // already has this name.
                Utils.GetSafe(_nameMap, type).Add(asset.name, asset);
            }

            if (category != null)
            {
                Utils.GetSafe(_categoryMap, category).Add(asset);
            }

            ListPool<Type>.Return(types);

            return true;
        }

        /// <summary>
        /// Recomputes the group, category and types from the asset's current values, so these must
        /// still match the values used at registration for every entry to be found and removed.
        /// </summary>
        private bool DeRegisterAssetInternal(Object asset)
        {
            if (!_registeredAssets.Remove(asset))
            {
                // Asset wasn't registered, skipping.
                return false;
            }

            List<Type> types = null;
            GetObjectMappingInfo(asset, out string groupName, out DataCategory category, ref types);

            foreach (Type type in types)
            {
                Utils.GetSafe(_typeMap, type).Remove(asset);
            }

            if (!string.IsNullOrEmpty(groupName))
            {
                foreach (Type type in types)
                {
                    Utils.GetSafe(Utils.GetSafe(_groupMap, groupName), type).Remove(asset);
                }
            }

            foreach (Type type in types)
            {
                // Removal is by key only, so it uses the asset's current name.
                Utils.GetSafe(_nameMap, type).Remove(asset.name);
            }

            if (category != null)
            {
                Utils.GetSafe(_categoryMap, category).Remove(asset);
            }

            ListPool<Type>.Return(types);

            return true;
        }

        private void GetObjectMappingInfo(Object asset, out string groupName, out DataCategory category,
            ref List<Type> types)
        {
            var gameDataObject = asset as IGameDataObject;

            // An asset that is not an IGameDataObject, or that has a null groupName, goes into the
            // STD group; an empty groupName is kept and later means no group.
            groupName = gameDataObject?.groupName ?? STANDARD_GROUP_NAME;
            category = gameDataObject?.category;

            ListPool<Type>.GetIfNull(ref types);
            DetectTypeMapping(asset, types);
        }

        /// <summary>
        /// Lists the asset's concrete type and then its base types, stopping before MonoBehaviour,
        /// ScriptableObject or UnityEngine.Object; for C : B : ScriptableObject the list is [C, B].
        /// Interfaces are not included.
        /// </summary>
        private List<Type> DetectTypeMapping(Object asset, List<Type> preAlloc = null)
        {
            ListPool<Type>.GetIfNull(ref preAlloc);

            for (Type currentType = asset.GetType();
                currentType != null && currentType != typeof(MonoBehaviour) &&
                currentType != typeof(ScriptableObject) && currentType != typeof(Object);
                currentType = currentType.BaseType)
            {
                preAlloc.Add(currentType);
            }

            return preAlloc;
        }

        /// <summary>
        /// Reads executionOrder from GameDataLoadedListenerAttribute on the listener's type,
        /// inherited attributes included, and defaults to 0; for example, -10 runs before an
        /// unmarked listener, which runs before 5.
        /// </summary>
        private int CompareListeners(IGameDataLoadedListener lhs, IGameDataLoadedListener rhs)
        {
            Type attrType = typeof(GameDataLoadedListenerAttribute);

            int lhsOrder = (lhs.GetType().GetCustomAttributes(attrType, true).FirstOrDefault() as GameDataLoadedListenerAttribute)?.executionOrder ?? 0;
            int rhsOrder = (rhs.GetType().GetCustomAttributes(attrType, true).FirstOrDefault() as GameDataLoadedListenerAttribute)?.executionOrder ?? 0;

            return lhsOrder.CompareTo(rhsOrder);
        }

        public ReadOnlyList<Object> GetAssetsRO(Type type)
        {
            return new ReadOnlyList<Object>(Utils.GetSafe(_typeMap, type));
        }

        public ReadOnlyList<Object> GetAssetsRO(Type type, string groupName)
        {
            return new ReadOnlyList<Object>(Utils.GetSafe(Utils.GetSafe(_groupMap, groupName), type));
        }

        public ReadOnlyList<Object> GetAssetsRO(DataCategory category)
        {
            return new ReadOnlyList<Object>(Utils.GetSafe(_categoryMap, category));
        }

        /// <summary>
        /// Copies the type's assets into preAlloc, or into a pooled list when none is given,
        /// keeping only instances of the type; an unknown type leaves the list unchanged.
        /// </summary>
        public List<Object> GetAssets(Type type, List<Object> preAlloc = null)
        {
            ListPool<Object>.GetIfNull(ref preAlloc);

            if (_typeMap.TryGetValue(type, out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    if (type.IsInstanceOfType(asset))
                        preAlloc.Add(asset);
                }
            }

            return preAlloc;
        }

        /// <summary>
        /// Each entry is cast to T; the cast holds because _typeMap files an asset only under types
        /// in its own class chain.
        /// </summary>
        public List<T> GetAssets<T>(List<T> preAlloc = null) where T : Object
        {
            ListPool<T>.GetIfNull(ref preAlloc);

            if (_typeMap.TryGetValue(typeof(T), out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    preAlloc.Add((T)asset);
                }
            }

            return preAlloc;
        }

        /// <summary>
        /// An unknown group, or a type that is absent from that group, leaves the list unchanged.
        /// </summary>
        public List<Object> GetAssets(Type type, string groupName, List<Object> preAlloc = null)
        {
            ListPool<Object>.GetIfNull(ref preAlloc);

            if (_groupMap.TryGetValue(groupName, out var typeMap) && typeMap.TryGetValue(type, out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    preAlloc.Add(asset);
                }
            }

            return preAlloc;
        }

        public List<T> GetAssets<T>(string groupName, List<T> preAlloc = null) where T : Object
        {
            ListPool<T>.GetIfNull(ref preAlloc);

            if (_groupMap.TryGetValue(groupName, out var typeMap) && typeMap.TryGetValue(typeof(T), out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    preAlloc.Add((T)asset);
                }
            }

            return preAlloc;
        }

        /// <summary>
        /// Entries of the category that are not a T fail the as cast and are skipped.
        /// </summary>
        public List<T> GetAssets<T>(DataCategory category, List<T> preAlloc = null) where T : Object, IGameDataObject
        {
            ListPool<T>.GetIfNull(ref preAlloc);

            if (_categoryMap.TryGetValue(category, out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    T assetWithGroup = asset as T;
                    if (assetWithGroup)
                    {
                        preAlloc.Add(assetWithGroup);
                    }
                }
            }

            return preAlloc;
        }

        /// <summary>
        /// Exact-name lookup in the type's name map; returns null when the type or the name is
        /// unknown.
        /// </summary>
        public Object GetAsset(Type type, string name)
        {
            if (_nameMap.TryGetValue(type, out var map) && map.TryGetValue(name, out Object asset))
            {
                return asset;
            }
            
            return null;
        }

        public T GetAsset<T>(string name) where T : Object
        {
            if (_nameMap.TryGetValue(typeof(T), out var map) && map.TryGetValue(name, out Object asset))
            {
                return (T)asset;
            }

            return null;
        }

        /// <summary>
        /// The id map is empty until OnGameDataLoaded has run.
        /// </summary>
        public Object GetAsset(int instanceId)
        {
            return _instanceIdMap[instanceId]; // throws exception if not found
        }

        public T GetAsset<T>(int instanceId) where T : Object
        {
            return (T)_instanceIdMap[instanceId]; // throws exception if not found
        }

        /// <summary>
        /// BinaryReader.ReadString consumes one length-prefixed string, so the stream advances even
        /// when the result is null; an empty name gives null with no lookup.
        /// </summary>
        public Object GetAsset(Type type, BinaryReader reader)
        {
            string assetName = reader.ReadString();
            return string.IsNullOrEmpty(assetName) ? null : GetAsset(type, assetName);
        }

        public T GetAsset<T>(BinaryReader reader) where T : Object
        {
            string assetName = reader.ReadString();
            return string.IsNullOrEmpty(assetName) ? null : GetAsset<T>(assetName);
        }

        public bool TryGetAsset<T>(string name, out T asset) where T : Object
        {
            asset = null;

            if (_nameMap.TryGetValue(typeof(T), out var map) && map.TryGetValue(name, out Object objAsset))
            {
                asset = (T)objAsset;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The name is always consumed; false means either an empty name or no asset of T with that
        /// name.
        /// </summary>
        public bool TryGetAsset<T>(BinaryReader reader, out T asset) where T : Object
        {
            asset = null;

            string assetName = reader.ReadString();
            if (string.IsNullOrEmpty(assetName))
                return false;

            return TryGetAsset(assetName, out asset);
        }

        /// <summary>
        /// Returns every key of _typeMap, so base types appear alongside concrete ones.
        /// </summary>
        public List<Type> GetAssetTypes(List<Type> preAlloc = null)
        {
            ListPool<Type>.GetIfNull(ref preAlloc);

            foreach (Type type in _typeMap.Keys)
            {
                preAlloc.Add(type);
            }

            return preAlloc;
        }

        /// <summary>
        /// Re-files the asset after its category or groupName has changed. It is removed from every
        /// category list and from every group's lists for its types, then added under its current
        /// category and group. A null or empty groupName leaves it in no group here, with no STD
        /// default.
        /// </summary>
        public void UpdateAssetCategory<T>(T asset) where T : Object, IGameDataObject
        {
            // Called without a list, DetectTypeMapping takes one from the pool; it is returned at
            // the end.
            List<Type> types = DetectTypeMapping(asset);

            foreach (List<Object> list in _categoryMap.Values)
            {
                list.Remove(asset);
            }

            if (asset.category)
            {
                Utils.GetSafe(_categoryMap, asset.category).Add(asset);
            }

            foreach (Type type in types)
            foreach (Dictionary<Type, List<Object>> map in _groupMap.Values)
            {
                Utils.GetSafe(map, type).Remove(asset);
            }

            foreach (Type type in types)
            {
                if (!string.IsNullOrEmpty(asset.groupName))
                {
                    Utils.GetSafe(Utils.GetSafe(_groupMap, asset.groupName), type).Add(asset);
                }
            }

            ListPool<Type>.Return(types);
        }
    }
}

/*
 * Builds and manages the per-tile GameObjects that draw one connectivity layer. Prefabs are
 * registered by state key after Awake creates the dictionaries, then InitVisualizations replaces
 * each with an inactive copy carrying tinted material copies and precomputes special height planes
 * for state pairs. At draw time a tile's connectivity is merged with the concat layers and run
 * through the modules to get a main and an additional state. An instance is then popped from a
 * pool keyed by that state's hash or built from the matching prefabs, and CleanVisualization
 * returns instances to that pool instead of destroying them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ConnectivityNetworkLayerVisualizations : MonoBehaviour
    {
        /// <summary>
        /// Vertical lift added to World.Pos(tile) for every drawn instance.
        /// </summary>
        public float yOffet;

        public ThemedMaterial materialTemplate;

        public Color visualizationColor = Color.white;

        public StandardShaderUtils.BlendMode visualizationBlendMode;

        /// <summary>
        /// Their connectivity bits are ORed into this layer's before modules run, and any of them
        /// occupying the tile forces the main part to be drawn.
        /// </summary>
        public ConnectivityNetworkLayer[] visualizationConnectivityConcatLayers;

        /// <summary>
        /// A tile is left undrawn when one of these layers occupies it and could draw its own
        /// visualization there; see IsTileVisualizationSuppressed.
        /// </summary>
        [FormerlySerializedAs("visualizationSupressors")]
        public ConnectivityNetworkLayer[] visualizationSuppressors;

        /// <summary>
        /// One entry per tile index, sized World.SizeIndex in Awake; null where no instance is
        /// currently shown.
        /// </summary>
        protected GameObject[] visualizations;

        protected List<Material> visualizationMaterials;

        protected List<ConnectivityNetworkLayerModule> modules;

        /// <summary>
        /// Maps each material found on the source prefabs to the tinted copy made in
        /// InitVisualizations; only the copies are destroyed in OnDestroy.
        /// </summary>
        protected Dictionary<Material, Material> _materialMap;
        /// <summary>
        /// Before InitVisualizations these hold the registered asset prefabs; afterwards they hold
        /// the working copies parked under the inactive Prefabs folder.
        /// </summary>
        protected Dictionary<ulong, GameObject> visualizationPrefabs;
        protected Dictionary<ulong, GameObject> additionalVisualizationPrefabs;
        protected Dictionary<ConnectivityVisualizationState, ConnectivityVisualizationSpecialHeightPlane> visualizationPrefabSpecialHeightPlanes;

        // Pool visualizations so that we can reuse them instead of instantiating them constantly
        private Dictionary<int, Stack<GameObject>> _visPool = new Dictionary<int, Stack<GameObject>>();
        /// <summary>
        /// Remembers the state each tile was last drawn with, so CleanVisualization pushes the
        /// instance into the pool of that same state.
        /// </summary>
        private Dictionary<int, ConnectivityVisualizationState> _visStateMapping = new Dictionary<int, ConnectivityVisualizationState>();

        private string _mainVisualizationNamePrefix = "main_";
        private string _additionalVisualizationNamePrefix = "additional_";

        [Header("Debug configuration")]
        [FormerlySerializedAs("supressVisualizationErrors")]
        public bool suppressVisualizationErrors;

        private ConnectivityNetworkLayer layer;

        /// <summary>
        /// Destroys the instances currently stored per tile and the material copies this component
        /// created; source materials are keys, not values, and are left alone.
        /// </summary>
        public void OnDestroy()
        {
            foreach (var viz in visualizations)
            {
                Destroy(viz);
            }

            foreach (var entry in _materialMap)
            {
                Destroy(entry.Value);
            }
        }

        /// <summary>
        /// Sets the colour of every material copy, replacing the tint InitVisualizations multiplied
        /// in; ResetColorOverride writes visualizationColor itself, not its product with the source
        /// colour.
        /// </summary>
        public void SetColorOverride(Color color)
        {
            for (var i = 0; i < visualizationMaterials.Count; i++)
            {
                visualizationMaterials[i].color = color;
            }
        }

        public void ResetColorOverride()
        {
            SetColorOverride(visualizationColor);
        }

        /// <summary>
        /// Each module receives the previous module's result and its return replaces the state, so
        /// a module can clear bits as well as add them. Example: connectivity 0b0011 with a concat
        /// layer reporting 0b0100 gives 0b0111 before the modules run.
        /// </summary>
        public ulong GetVisualizationState(int tile, byte connectivity, ref ulong additional, ref bool drawMain)
        {
            foreach (ConnectivityNetworkLayer concatLayer in visualizationConnectivityConcatLayers)
            {
                drawMain |= concatLayer.At(tile, true);
                connectivity |= concatLayer.GetConnectivity(tile);
            }

            ulong visState = connectivity;

            for (int i = 0; i < modules.Count; i++)
            {
                visState = modules[i].ApplyVisualizationState(visState, tile, ref additional);
            }

            return visState;
        }

        /// <summary>
        /// Unlike GetVisualizationState, concat layers are ignored and each module's result is ORed
        /// into the running state, so bits already set are never cleared here.
        /// </summary>
        public ulong GetLayerVisualizationState(int tile, byte connectivity, ref ulong additional)
        {
            ulong visState = connectivity;

            for (int i = 0; i < modules.Count; i++)
            {
                visState |= modules[i].ApplyVisualizationState(visState, tile, ref additional);
            }

            return visState;
        }

        public GameObject GetVisualization(int tileIndex)
        {
            return visualizations[tileIndex];
        }

        /// <summary>
        /// Finds the child named by DrawVisualization, for example main_5 for main state 5; returns
        /// null when the tile has no instance or no such child.
        /// </summary>
        public GameObject GetMainVisualization(int tileIndex, ConnectivityVisualizationState state)
        {
            var visualization = GetVisualization(tileIndex);
            if (visualization)
            {
                var mainVisualization = visualization.transform.Find(_mainVisualizationNamePrefix + state.mainState);
                return mainVisualization ? mainVisualization.gameObject : null;
            }
            return null;
        }

        public GameObject GetAdditionalVisualization(int tileIndex, ConnectivityVisualizationState state)
        {
            var visualization = GetVisualization(tileIndex);
            if (visualization)
            {
                var additionalVisualization = visualization.transform.Find(_additionalVisualizationNamePrefix + state.additionalState);
                return additionalVisualization ? additionalVisualization.gameObject : null;
            }
            return null;
        }

        public bool HasVisualization(ulong state)
        {
            return visualizationPrefabs.ContainsKey(state);
        }

        public bool HasAdditionalVisualization(ulong state)
        {
            return additionalVisualizationPrefabs.ContainsKey(state);
        }

        public IEnumerable<ulong> GetMainVisualizationStates()
        {
            return visualizationPrefabs.Keys;
        }

        /// <summary>
        /// Uses Add, so registering the same state twice throws, while the additional variant below
        /// keeps the first prefab and ignores later ones. Both must be called after Awake and
        /// before InitVisualizations, which copies only what is registered at that point.
        /// </summary>
        public void RegisterVisualizationPrefab(ulong state, GameObject prefab)
        {
            visualizationPrefabs.Add(state, prefab);
        }

        public void RegisterAdditionalVisualizationPrefab(ulong state, GameObject prefab)
        {
            if (!additionalVisualizationPrefabs.ContainsKey(state))
            {
                additionalVisualizationPrefabs.Add(state, prefab);
            }
        }

        public GameObject GetVisualizationPrefab(ulong state)
        {
            GameObject prefab = null;
            visualizationPrefabs.TryGetValue(state, out prefab);
            return prefab;
        }

        public GameObject GetAdditionalVisualizationPrefab(ulong state)
        {
            GameObject prefab = null;
            additionalVisualizationPrefabs.TryGetValue(state, out prefab);
            return prefab;
        }

        // Will throw an exception if there is no state for the given prefab!
        public ulong GetVisualizationStateFromPrefab(GameObject prefab)
        {
            // Scans only the main prefabs linearly; after InitVisualizations these are the copies,
            // so passing an asset prefab finds nothing and throws.
            foreach (var pair in visualizationPrefabs)
            {
                if (pair.Value == prefab)
                {
                    return pair.Key;
                }
            }
            throw new KeyNotFoundException();
        }

        // Replace by equivalent materials and add special height planes
        public void InitVisualizations(List<ConnectivityNetworkLayerModule> modules)
        {
            // Must run once after all prefabs are registered, because it replaces both prefab
            // dictionaries with copies and builds the material map and height-plane table from
            // them.
            this.modules = new List<ConnectivityNetworkLayerModule>(modules);

            _materialMap = new Dictionary<Material, Material>();

            HashSet<Material> prefabMaterials = new HashSet<Material>();
            visualizationPrefabSpecialHeightPlanes = new Dictionary<ConnectivityVisualizationState, ConnectivityVisualizationSpecialHeightPlane>();
            visualizationMaterials = new List<Material>();

            // The folder is inactive, so the prefab copies parked under it stay inactive in the
            // hierarchy and do not render.
            var folder = new GameObject("Prefabs").transform;
            folder.transform.parent = transform;
            folder.gameObject.SetActive(false);
            visualizationPrefabs = ProcessPrefabs(visualizationPrefabs, folder, prefabMaterials);
            additionalVisualizationPrefabs = ProcessPrefabs(additionalVisualizationPrefabs, folder, prefabMaterials);

            // Create material set
            // Make a copy of each material because we don't want to change the source texture atlas
            foreach (var mat in prefabMaterials)
            {
                // Copies the theme template when its value is set, otherwise the source material,
                // keeps the source texture, then multiplies the colour by visualizationColor.
                Material visMat = new Material(materialTemplate.value ? materialTemplate : mat) { mainTexture = mat.mainTexture };
                visMat.color *= visualizationColor;
                StandardShaderUtils.ChangeRenderMode(visMat, visualizationBlendMode);
                visualizationMaterials.Add(visMat);

                // Shaders other than Standard take the source material's render queue, so the copy
                // sorts like the original.
                if (visMat.shader.name != "Standard")
                {
                    visMat.renderQueue = mat.renderQueue;
                }

                // prefabMaterials is a set, so each material arrives once; the check keeps Add
                // from throwing regardless.
                if (!_materialMap.ContainsKey(mat))
                {
                    _materialMap.Add(mat, visMat);
                }
            }

            // Replace materials
            ApplyNewMaterials(visualizationPrefabs, _materialMap);
            ApplyNewMaterials(additionalVisualizationPrefabs, _materialMap);

            // Create special height planes for combinations
            foreach (var mainViz in visualizationPrefabs)
            {
                // For every main and additional pair the main prefab's height plane wins and the
                // additional prefab's is used only when the main has none; the stored value is
                // null when neither has one.
                foreach (var additionalViz in additionalVisualizationPrefabs)
                {
                    var heightPlane = mainViz.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                    if (!heightPlane)
                    {
                        heightPlane = additionalViz.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                    }

                    visualizationPrefabSpecialHeightPlanes.Add(
                        new ConnectivityVisualizationState(mainViz.Key, additionalViz.Key, true),
                        heightPlane
                    );
                }
            }

            // Also register special height planes of additional visualizations
            foreach (var additionalViz in additionalVisualizationPrefabs)
            {
                var heightPlane = additionalViz.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                // Main state 0 with drawMain false matches a tile showing only its additional
                // part; the indexer overwrites instead of throwing on an existing key.
                var stateAdditionalOnly = new ConnectivityVisualizationState(0, additionalViz.Key, false);
                visualizationPrefabSpecialHeightPlanes[stateAdditionalOnly] = heightPlane;
            }

            // And special height planes of main visualizations
            foreach (var mainViz in visualizationPrefabs)
            {
                var heightPlane = mainViz.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                var stateMainOnly = new ConnectivityVisualizationState(mainViz.Key, 0, true);
                visualizationPrefabSpecialHeightPlanes[stateMainOnly] = heightPlane;
            }
        }

        /// <summary>
        /// Returns the tinted copy for a source material, or the material itself when it was never
        /// found on a prefab.
        /// </summary>
        public Material GetProcessedMaterial(Material original)
        {
            if (_materialMap.TryGetValue(original, out var result))
            {
                return result;
            }

            return original;
        }

        public Dictionary<Material, Material>.ValueCollection GetProcessedMaterials()
        {
            return _materialMap.Values;
        }

        /// <summary>
        /// Stops at the first suppressor that both occupies the tile and has prefabs for the state
        /// it would compute there; with no suppressors configured nothing is suppressed.
        /// </summary>
        public bool IsTileVisualizationSuppressed(int tile)
        {
            if (visualizationSuppressors == null || visualizationSuppressors.Length == 0)
            {
                return false;
            }

            for (var i = 0; i < visualizationSuppressors.Length; i++)
            {
                var viz = visualizationSuppressors[i];
                var connectivity = viz.GetConnectivity(tile);
                var drawMain = viz.At(tile, true);
                if (viz.At(tile, false) && viz.viz.CanDrawVisualization(tile, connectivity, drawMain)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Invalid tiles are logged and ignored. The instance is deactivated and pushed onto the
        /// pool for the state recorded by DrawVisualization, so a later tile with an equal state
        /// hash reuses it without rebuilding children.
        /// </summary>
        public void CleanVisualization(int tile)
        {
            if (!Tile.IsValid(tile))
            {
                Debug.LogError($"Attempted to clean up invalid tile {Tile.GetCoordinateString(tile)}");
                return;
            }

            var visualization = visualizations[tile];
            if (visualization != null)
            {
                visualization.SetActive(false);

                var stateId = _visStateMapping[tile];
                var pool = _visPool.GetSafe(stateId.GetHashCode());
                pool.Push(visualization);
                visualizations[tile] = null;
            }
        }

        /// <summary>
        /// Same state computation as DrawVisualization without building anything. A main prefab is
        /// required only when drawMain ends up true, an additional prefab only for a non-zero
        /// additional state; with drawMain false and additional 0 the result is true.
        /// </summary>
        public bool CanDrawVisualization(int tile, byte connectivity, bool drawMain)
        {
            ulong additional = 0;
            var visState = GetVisualizationState(tile, connectivity, ref additional, ref drawMain);
            var state = new ConnectivityVisualizationState(visState, additional, drawMain);
            var hasMain = !state.drawMain || visualizationPrefabs.ContainsKey(state.mainState);
            var hasAdditional = state.additionalState == 0 || additionalVisualizationPrefabs.ContainsKey(state.additionalState);
            return hasMain && hasAdditional;
        }

        /// <summary>
        /// The state is recorded before the instance is built, so CleanVisualization can find its
        /// pool even if building fails.
        /// </summary>
        public ConnectivityVisualizationState DrawVisualization(int tile, byte connectivity, bool drawMain)
        {
            ulong additional = 0;
            var visState = GetVisualizationState(tile, connectivity, ref additional, ref drawMain);

            var state = new ConnectivityVisualizationState(visState, additional, drawMain);

            _visStateMapping.SetSafe(tile, state);

            GameObject instance = null;
            try
            {
                // GetSafe is assumed to create an empty stack; reused instances
                // already hold the right children for this state.
                var pool = _visPool.GetSafe(state.GetHashCode());
                // Pooled instances keep the children built for an equal state hash; only name,
                // parent, position and child transforms are refreshed below.
                if (pool.Count > 0)
                {
                    // Reuse previous instance
                    instance = pool.Pop();
                    instance.SetActive(true);
                    instance.name = tile.ToString();
                }
                else
                {
                    instance = new GameObject(tile.ToString());
                    instance.transform.rotation = Quaternion.identity;

                    if (state.drawMain)
                    {
                        GameObject viz = SpawnVisualization(state.mainState, visualizationPrefabs, false, instance.transform);
                        if (viz)
                        {
                            // Names carry the state so GetMainVisualization and
                            // GetAdditionalVisualization can find these children with
                            // Transform.Find.
                            viz.name = _mainVisualizationNamePrefix + visState;
                        }
                    }

                    if (state.additionalState != 0)
                    {
                        GameObject additionalViz = SpawnVisualization(state.additionalState, additionalVisualizationPrefabs, false, instance.transform);
                        if (additionalViz)
                        {
                            additionalViz.name = _additionalVisualizationNamePrefix + additional;
                        }
                    }
                }

                // Parent and position are applied to both reused and new instances, since a pooled
                // instance keeps its last tile's position.
                instance.transform.parent = transform;
                instance.transform.position = World.Pos(tile) + Vector3.up * yOffet;

                // Only direct children are reset to zero offset, no rotation and unit scale, then
                // sent OnNetworkVisualizationInit with this layer, which happens again on every
                // reuse.
                for (int i = 0; i < instance.transform.childCount; i++)
                {
                    var child = instance.transform.GetChild(i);
                    child.localPosition = Vector3.zero;
                    child.localRotation = Quaternion.identity;
                    child.localScale = Vector3.one;

                    child.SendMessage("OnNetworkVisualizationInit", layer, SendMessageOptions.DontRequireReceiver);
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged unless suppressed and never rethrown; the slot still receives
                // whatever instance exists, which is null if the failure came before it was
                // created.
                if (!suppressVisualizationErrors)
                {
                    Debug.LogError($"Error creating tile visualization for tile {tile} - Visualization state: {state}");
                    Debug.LogException(e);
                }
            }

            visualizations[tile] = instance;

            return state;
        }

        public ConnectivityVisualizationSpecialHeightPlane GetSpecialHeightPlane(ConnectivityVisualizationState state)
        {
            ConnectivityVisualizationSpecialHeightPlane plane = null;
            visualizationPrefabSpecialHeightPlanes.TryGetValue(state, out plane);
            return plane;
        }

        /// <summary>
        /// Creates the prefab dictionaries so prefabs can be registered before InitVisualizations,
        /// and caches the sibling layer that DrawVisualization sends to children.
        /// </summary>
        public void Awake()
        {
            visualizationPrefabs = new Dictionary<ulong, GameObject>();
            additionalVisualizationPrefabs = new Dictionary<ulong, GameObject>();
            visualizations = new GameObject[World.SizeIndex];
            layer = GetComponent<ConnectivityNetworkLayer>();
        }

        // Create copies of the asset prefabs and returns a collection containing the copies
        private Dictionary<ulong, GameObject> ProcessPrefabs(Dictionary<ulong, GameObject> prefabs, Transform folder, HashSet<Material> materials)
        {
            // Instantiates each prefab under the folder with the same state key and collects the
            // shared materials of the copy's renderers into materials.
            Dictionary<ulong, GameObject> bff = new Dictionary<ulong, GameObject>();
            foreach (var pair in prefabs)
            {
                var state = pair.Key;
                var instance = Instantiate(pair.Value, folder);
                foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
                {
                    materials.UnionWith(renderer.sharedMaterials);
                }
                bff.Add(state, instance);
            }
            return bff;
        }

        // Replace materials in given collection with copies
        private void ApplyNewMaterials(Dictionary<ulong, GameObject> prefabs,
            Dictionary<Material, Material> materialMap)
        {
            // Indexes materialMap directly, relying on ProcessPrefabs having collected every
            // material these renderers use; the new arrays change only the copies, not the asset
            // prefabs.
            foreach (var pair in prefabs)
            {
                foreach (var renderer in pair.Value.GetComponentsInChildren<Renderer>())
                {
                    Material[] mats = new Material[renderer.sharedMaterials.Length];
                    for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                    {
                        mats[i] = materialMap[renderer.sharedMaterials[i]];
                    }
                    renderer.sharedMaterials = mats;
                }
            }
        }

        /// <summary>
        /// Returns null when no prefab is registered for state, and DrawVisualization then skips
        /// that child. The copy keeps the prefab's local scale and is activated explicitly.
        /// </summary>
        private GameObject SpawnVisualization(ulong state, Dictionary<ulong, GameObject> prefabs, bool ignorePool, Transform parent)
        {
            GameObject spawned = null;
            GameObject prefab;
            if (prefabs.TryGetValue(state, out prefab))
            {
                spawned = Instantiate(prefab, parent, true);
                spawned.transform.localPosition = Vector3.zero;
                spawned.transform.localRotation = Quaternion.identity;
                spawned.transform.localScale = prefab.transform.localScale;
                spawned.SetActive(true);
            }

            return spawned;
        }
    }
}

/*
 * Shows a resource node's model and keeps it in step with the node. Initialize picks a theme
 * variation from the tile index and gives it an optional random yaw and offset. It then spawns the
 * model either as a child instance or as an ECS entity and caches the local transform matrix that
 * GetWorldMatrix combines with the node's transform. Once the world is ready, a statically batched
 * node hands its mesh to StaticBatching and destroys the instance, while any other node gets a
 * StandardDemolishableRenderer. Later calls for building on top, demolishing, moving, clearing and
 * demolish highlighting choose between the entity, batched and instance paths with the same tests.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ResourceNodeVisuals : MonoBehaviour, IDemolishableRenderer, ISpecialHighlightedObject, IWorldReadyListener
    {
        public bool staticlyBatchResource;
        public bool randomizeRotation;
        /// <summary>
        /// Largest offset, in either direction on x and on z, applied around the node's centre when
        /// it is greater than zero.
        /// </summary>
        [Range(0, 0.5f)] public float randomizePositionMargin;
        public bool flattenTerrain;
        /// <summary>
        /// When set, building on top hides the model and demolishing that building shows it again.
        /// </summary>
        public bool hideWhenBuiltOnTop;
        [SerializeField]
        [FormerlySerializedAs("useECSVisualization")]
        bool _useECSVisualization = true;

        /// <summary>
        /// The variation prefab picked by Initialize; the spawned copy, the batched mesh and the
        /// highlight meshes all come from it.
        /// </summary>
        public GameObject visualization { get; private set; } = null;

        GameObject _visualizationInstance = null;
        /// <summary>
        /// Offset, rotation and unit scale of the model relative to the node. GetWorldMatrix
        /// multiplies the node's localToWorldMatrix by it, so every change to the model's placement
        /// must refresh it.
        /// </summary>
        Matrix4x4 _visualizationLocalTRS;
        Vector3 _visualizationLocalPosition = Vector3.zero;
        HighlightedObject _highlight = null;
        MeshFilter _visualizationMeshFilter = null;
        Unity.Entities.Entity _visualizationEntity;

        /// <summary>
        /// True only when this node opts in and the world settings enable static batching; false
        /// while no GameParametersManager instance exists.
        /// </summary>
        public bool useStaticBatching => staticlyBatchResource && (ManagerBehaviour<GameParametersManager>.instance?.world.enableStaticBatching ?? false);

        protected VariationCategory visualizationsCategory { get; set; } = null;
        bool useECSVisualization => false;

        public virtual void Initialize(ResourceNode node, int tileIndex)
        {
            var visualizationProvider = ManagerBehaviour<ThemeManager>.instance.theme.GetVisualizationProvider(node.prefab);
            // The variation index is derived from the tile index and passed to the provider
            // together with the category.
            visualization = visualizationProvider.GetVariation(VisualizationProvider.RandomInt(tileIndex),
                visualizationsCategory);
            Vector3 newVisualizationLocalEulerAngles = visualization.transform.localEulerAngles;

            if (randomizeRotation)
            {
                // Yaw only, anywhere from 0 to 360 degrees; the prefab's x and z angles are
                // replaced by zero.
                newVisualizationLocalEulerAngles = new Vector3(0.0f, 360.0f * Random.value, 0.0f);
            }

            _visualizationLocalPosition = Vector3.zero;
            if (randomizePositionMargin > 0.0f)
            {
                // Each horizontal axis gets its own offset. With a margin of 0.25 the model can
                // land up to 0.25 away on x and on z, and its height is unchanged.
                _visualizationLocalPosition += new Vector3(Random.Range(-1.0f * randomizePositionMargin, randomizePositionMargin), 0.0f,
                        Random.Range(-1.0f * randomizePositionMargin, randomizePositionMargin));
            }


            if(useECSVisualization) {
                _visualizationMeshFilter = visualization.GetComponentInChildren<MeshFilter>();

                if(_visualizationMeshFilter == null) {
                    Debug.LogError($"Mesh filter is null {gameObject.name}");
                }
                else if(_visualizationMeshFilter.sharedMesh == null) {
                    Debug.LogError($"Mesh null {gameObject.name}");
                }
                else {
                    var rotation = Quaternion.Euler(newVisualizationLocalEulerAngles);
                    _visualizationLocalTRS = Matrix4x4.TRS(_visualizationLocalPosition, rotation, Vector3.one);
                    // The entity gets the node's world position plus the offset, with the rotation
                    // passed as given.
                    _visualizationEntity = ECSEntityManager.CreateResourceNode(_visualizationMeshFilter, transform.position + _visualizationLocalPosition, rotation);
                }
            }
            else {
                _visualizationInstance = Instantiate(visualization, this.transform);
                _visualizationInstance.transform.localPosition = _visualizationLocalPosition;
                // This sets world angles, so the next line reads back localRotation to store the
                // rotation relative to the node.
                _visualizationInstance.transform.eulerAngles = newVisualizationLocalEulerAngles;
                _visualizationLocalTRS = Matrix4x4.TRS(_visualizationInstance.transform.localPosition, _visualizationInstance.transform.localRotation, Vector3.one);
            }

            if (flattenTerrain)
            {
                World.Visuals.SetFlat(tileIndex, true);
            }

            // The highlight component lives on the node, not on the model.
            _highlight = node.GetComponent<HighlightedObject>();
            UpdateHighlight();

            // From here on, a harvester reserving the node recolours its highlight.
            node.OnReserved += OnNodeReserved;
        }

        /// <summary>
        /// Takes world-space angles. Both paths recompute the cached matrix, so the batched,
        /// highlight and mesh-info matrices follow the new rotation.
        /// </summary>
        public void SetRotationEuler(Vector3 euler)
        {
            if(useECSVisualization) {
                var rotation = Quaternion.Euler(euler);
                ECSEntityManager.SetEntityRotation(_visualizationEntity, rotation);
                _visualizationLocalTRS = Matrix4x4.TRS(_visualizationLocalPosition, rotation, Vector3.one);
            }
            else {
                var visualizationTransform = _visualizationInstance.transform;
                visualizationTransform.eulerAngles = euler;
                _visualizationLocalTRS = Matrix4x4.TRS(visualizationTransform.localPosition, visualizationTransform.localRotation,
                                                       Vector3.one);
            }
        }

        void UpdateHighlight()
        {
            // Applies the theme's outline colour only when a theme exists and asks for an
            // override; otherwise the highlight keeps its colour.
            var theme = ManagerBehaviour<ThemeManager>.instance.theme;

            if (theme && theme.highlightOverrides.overrideHighlightColor)
            {
                _highlight.highlightColor = theme.highlightOverrides.highlightColorOutline;
            }
        }

        /// <summary>
        /// Removes the model by whichever path holds it: the entity, the batched entry keyed by
        /// this game object, or the child instance.
        /// </summary>
        public void Clear()
        {
            if(useECSVisualization) {
                ECSEntityManager.DestroyEntity(_visualizationEntity);
            }
            else if (useStaticBatching &&
                ManagerBehaviour<StaticBatching>.instance)
            {
                ManagerBehaviour<StaticBatching>.instance.DeleteObject(this.gameObject);
            }
            else {
                Destroy(_visualizationInstance);
            }
        }

        /// <summary>
        /// A null instance means OnWorldBecameReady already moved the model into static batching.
        /// Hiding then deletes the batched entry instead of deactivating a child.
        /// </summary>
        public void BuiltOnTop(Building building)
        {
            if(useECSVisualization) {
                ECSEntityManager.SetEntityActive(_visualizationEntity, !hideWhenBuiltOnTop);
            }
            else if (_visualizationInstance == null && useStaticBatching &&
                ManagerBehaviour<StaticBatching>.instance)
            {
                if (hideWhenBuiltOnTop)
                    ManagerBehaviour<StaticBatching>.instance.DeleteObject(this.gameObject);
            }
            else {
                _visualizationInstance.SetActive(!hideWhenBuiltOnTop);
            }
        }

        public void DemolishedOnTop(Building building)
        {
            if(useECSVisualization) {
                ECSEntityManager.SetEntityActive(_visualizationEntity, true);
            }
            else if (_visualizationInstance == null && useStaticBatching &&
                ManagerBehaviour<StaticBatching>.instance)
            {
                // Re-registers only when BuiltOnTop deleted the entry, which happens only with
                // hideWhenBuiltOnTop set.
                if (hideWhenBuiltOnTop)
                    ManagerBehaviour<StaticBatching>.instance.RegisterObject(this.gameObject, visualization, GetWorldMatrix());
            }
            else {
                _visualizationInstance.SetActive(true);
            }
        }

        void OnNodeReserved(Harvester obj)
        {
            // A null harvester, or one without a HighlightedObject, leaves the node's colour as it
            // was.
            var harvesterHighlight = obj?.GetComponent<HighlightedObject>();

            if (harvesterHighlight)
            {
                _highlight.highlightColor = harvesterHighlight.highlightColor;
            }
        }

        /// <summary>
        /// Pushes the node's current placement to the entity or to the batched entry. A child
        /// instance needs nothing here because it moves with its parent.
        /// </summary>
        public void UpdateNode()
        {
            if(useECSVisualization) {
                ECSEntityManager.SetEntityPosition(_visualizationEntity, transform.position + _visualizationLocalPosition);
            }
            else if (useStaticBatching &&
                ManagerBehaviour<StaticBatching>.instance)
            {
                ManagerBehaviour<StaticBatching>.instance.UpdateObject(gameObject, visualization, GetWorldMatrix());
            }
        }

        Matrix4x4 GetWorldMatrix()
        {
            // The node's world matrix times the model's local TRS gives the model's world
            // transform, even after the instance is destroyed.
            return transform.localToWorldMatrix * _visualizationLocalTRS;
        }

        /// <summary>
        /// Set and cleared by the demolish highlight callbacks; UpdateHighlightRenderer draws only
        /// while it is true.
        /// </summary>
        bool isDemolishHighlighted = false;

        public void OnEnableHighlight()
        {
            isDemolishHighlighted = true;
        }

        public void OnDisableHighlight()
        {
            isDemolishHighlighted = false;
        }

        /// <summary>
        /// Graphics.DrawMesh draws for a single frame, so this has to be called on every frame the
        /// demolish highlight should show.
        /// </summary>
        public void UpdateHighlightRenderer()
        {
            if (!isDemolishHighlighted)
                return;

            var filters = ListPool<MeshFilter>.Get();
            visualization.GetComponentsInChildren(filters);
            foreach (var filter in filters)
            {
                // Combines the model's world matrix with each mesh's matrix inside the variation
                // prefab, so child meshes keep their offsets from the prefab root.
                var worldMatrix = GetWorldMatrix() * filter.transform.localToWorldMatrix;
                var renderer = filter.GetComponent<MeshRenderer>();
                Graphics.DrawMesh(filter.sharedMesh, worldMatrix, DemolishBuildMode.instance.overdrawDemolishMaterial, gameObject.layer);
            }
            ListPool<MeshFilter>.Return(filters);
        }

        /// <summary>
        /// With batching the instance is gone, so highlighting has to draw from meshes rather than
        /// from a renderer on the object.
        /// </summary>
        public bool useMeshBasedHighlightRendering => useStaticBatching;
        /// <summary>
        /// Appends to data without clearing it. It adds one mesh and world matrix per MeshFilter in
        /// the variation prefab, or the single cached filter on the entity path.
        /// </summary>
        public void GetMeshInfo(List<KeyValuePair<Mesh, Matrix4x4>> data)
        {
            if(useECSVisualization) {
                var transform = _visualizationMeshFilter.transform;
                var worldMatrix = GetWorldMatrix() * transform.localToWorldMatrix;
                data.Add(new KeyValuePair<Mesh, Matrix4x4>(_visualizationMeshFilter.sharedMesh, worldMatrix));
            }
            else {
                var filters = ListPool<MeshFilter>.Get();
                visualization.GetComponentsInChildren(filters);
                foreach (var filter in filters)
                {
                    var worldMatrix = GetWorldMatrix() * filter.transform.localToWorldMatrix;
                    data.Add(new KeyValuePair<Mesh, Matrix4x4>(filter.sharedMesh, worldMatrix));
                }
                ListPool<MeshFilter>.Return(filters);
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if(!useECSVisualization) {
                if (useStaticBatching && ManagerBehaviour<StaticBatching>.instance)
                {
                    // Refreshed from the instance just before it is destroyed, since afterwards
                    // only the cached matrix records where the model sits.
                    _visualizationLocalTRS = Matrix4x4.TRS(_visualizationInstance.transform.localPosition, _visualizationInstance.transform.localRotation,
                                                           Vector3.one);
                    ManagerBehaviour<StaticBatching>.instance.RegisterObject(this.gameObject, visualization, GetWorldMatrix());
                    Destroy(_visualizationInstance);
                }
                else
                {
                    // Nodes that are not batched keep their instance and get a standard renderer
                    // for demolish highlighting.
                    this.gameObject.AddComponent<StandardDemolishableRenderer>();
                }
            }
        }
    }
}

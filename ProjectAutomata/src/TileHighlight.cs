/*
 * Draws a translucent overlay on the tiles within a radius of a building and highlights matching
 * resource nodes inside that area. Initialize creates a child object with an outline highlight,
 * the tile material and a dynamic mesh, and collects the building's area-of-effect providers
 * sorted by priority. While visible, CustomUpdate takes the radius from the first enabled provider
 * and marks the mesh dirty when the radius or a preview's transform changes. Draw rebuilds
 * vertices and triangles only when the mesh is dirty. Showing and hiding raise and lower a shared
 * highlight count on resource nodes whose prefab is listed, so several overlays can highlight the
 * same node.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using System.Linq;
using UnityEngine.Serialization;
using ProjectAutomata;

namespace ProjectAutomata
{
    public class TileHighlight : BuildingBehaviour, ICustomUpdateble, ICustomLateUpdatable
    {
    	[GameDataObjectProperty(typeof(ResourceNode), null)]
    	[FormerlySerializedAs("HighlightedResourceNodes")]
    	public ResourceNode[] highlightedResourceNodes;
    	/// <summary>
    	/// Starts negative and is changed through the radius property, which marks the mesh dirty
    	/// only when the value actually changes.
    	/// </summary>
    	[FormerlySerializedAs("SetRadius"), FormerlySerializedAs("radius"), SerializeField]
        private float _radius = -1;

    	[FormerlySerializedAs("yOffset")]
    	public float heightOffset = 0;

    	/// <summary>
    	/// Fill colour of the overlay mesh, with a default alpha of .35, while highlightOutline
    	/// colours the outline highlight component.
    	/// </summary>
    	public Color highlightColor = new Color(1,1,1,.35f);
    	public Color highlightOutline = Color.white;
    	public int highlightValue = 100;
    	public int highlightWidth = 1;

    	/// <summary>
    	/// Highlights this overlay has counted up. Each must be counted down exactly once, which
    	/// DisableHighlightedObjectsInRadius does before clearing the list.
    	/// </summary>
    	List<HighlightedObject> _currentlyHighlightedObjects = new List<HighlightedObject>();

        private GameObject _tileHighlightGameObject;
        private MeshFilter _meshFilter;
        private Mesh _mesh;
        /// <summary>
        /// While this is set, the next Draw rebuilds the mesh and then clears it.
        /// </summary>
        private bool _meshDirty;

    	private HighlightedObject _highlightedObject;
    	private bool _visible;
        private bool _preview;
    	/// <summary>
    	/// Sorted by ascending aoePriority, so CustomUpdate uses the enabled provider with the
    	/// lowest priority value.
    	/// </summary>
    	private List<IAreaOfEffectProvider> areaOfEffectProviders;

        public override bool removeOnPreview
        {
            get { return false; }
        }

        public float radius
        {
            get { return _radius; }
            set
            {
                // Mathf.Approximately keeps tiny float differences from triggering a rebuild.
                if (!Mathf.Approximately(_radius, value))
                {
                    _radius = value;
                    _meshDirty = true;
                }
            }
        }

    	public bool visible
    	{
    		get { return _visible; }
    	}

    	public GameObject tilehightlightGo
    	{
    		get
    		{
    			return _tileHighlightGameObject;
    		}
    	}

    	/// <summary>
    	/// Raised at the end of mesh setup in Initialize, passing the new child object.
    	/// </summary>
    	public event System.Action<GameObject> initialized;

        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            _preview = true;
        }

        /// <summary>
        /// Runs its setup only once, because later calls return as soon as the child object exists.
        /// </summary>
        public void Initialize()
        {
            if (_tileHighlightGameObject)
                return;

            _tileHighlightGameObject = new GameObject("TileHighlight");
            _tileHighlightGameObject.transform.SetParent(transform, false);
            _tileHighlightGameObject.transform.localPosition = Vector3.up * heightOffset;
            _tileHighlightGameObject.layer = LayerMask.NameToLayer("IgnoreHighlight");


            _highlightedObject = _tileHighlightGameObject.AddComponent<HighlightedObject>();
            _highlightedObject.highlightColor = highlightOutline;
            _highlightedObject.highlightValue = highlightValue;
            _highlightedObject.highlightWidth = highlightWidth;

            MeshRenderer renderer = _tileHighlightGameObject.AddComponent<MeshRenderer>();
            Material material = Resources.Load<Material>("Materials/tilehighlight");
            if (material)
            {
                renderer.material = material;
                renderer.material.color = highlightColor;
            }
            else
            {
                // Without the material, the component destroys itself and skips the rest of setup,
                // leaving the mesh, filter and provider list unset.
                UnityEngine.Debug.Log("Couldn't find material!");
                Destroy(this);
                return;
            }

            _mesh = new Mesh { name = "TileHighlight" };
            // Marked dynamic because the mesh is rebuilt whenever the radius or a preview's
            // position changes.
            _mesh.MarkDynamic();

            _meshFilter = _tileHighlightGameObject.AddComponent<MeshFilter>();
            _meshFilter.mesh = _mesh;
            // Ensures the first Draw always builds the mesh.
            _meshDirty = true;
    		initialized?.Invoke(_tileHighlightGameObject);

            areaOfEffectProviders = new List<IAreaOfEffectProvider>();
            GetComponents(areaOfEffectProviders);
            areaOfEffectProviders.Sort((IAreaOfEffectProvider lhs, IAreaOfEffectProvider rhs) => { return lhs.aoePriority.CompareTo(rhs.aoePriority); });
        }

        /// <summary>
        /// Does nothing before Initialize has created the child object. Draw may already refresh
        /// the resource highlights, and refreshing again here is harmless because each refresh
        /// releases its counts before reapplying them.
        /// </summary>
        public void ShowTilehighlight()
        {
            if (!_tileHighlightGameObject) return;

            Draw();

            _tileHighlightGameObject.SetActive(true);

    		RefreshHighlightedObjects();

    		_visible = true;
        }

    	public void ChangeVisibility(bool show)
    	{
    		if (show)
    		{
    			ShowTilehighlight();
    		}
    		else
    		{
    			HideTilehighlight();
    		}
    	}

    	/// <summary>
    	/// For each tile in the area, raises the count of a listed resource node's highlight and
    	/// enables it, at most once per node per pass. highlightedResourceNodes must be non-null.
    	/// </summary>
    	private void EnableHighlightedObjectsInRadius()
        {
            IterateThroughAffectedTiles((x, y) =>
            {
                var resource = World.ResourceNodes.GetResource(Tile.GetIndex(x, y));
                
                if (!resource)
                    return;

                if (!highlightedResourceNodes.Contains(resource.prefab))
                    return;

                var highlightedObject = resource.GetComponent<HighlightedObject>();

                if (highlightedObject && !_currentlyHighlightedObjects.Contains(highlightedObject))
                {
                    highlightedObject.highlightCount++;

                    highlightedObject.enabled = true;

                    _currentlyHighlightedObjects.Add(highlightedObject);
                }
             });
        }

        /// <summary>
        /// Lowers each tracked count and keeps a highlight enabled only while another overlay still
        /// holds it. Example: a count of 2 drops to 1 and stays enabled. Destroyed highlights are
        /// skipped, then the list is emptied.
        /// </summary>
        private void DisableHighlightedObjectsInRadius()
        {
            foreach (var highlightedObject in _currentlyHighlightedObjects)
            {
                if (highlightedObject)
                {
                    highlightedObject.highlightCount--;
                    highlightedObject.enabled = highlightedObject.highlightCount > 0;
                }
            }

            _currentlyHighlightedObjects.Clear();
        }

    	private void RefreshHighlightedObjects()
    	{
    		DisableHighlightedObjectsInRadius();
    		EnableHighlightedObjectsInRadius();
    	}

        public void HideTilehighlight()
        {
            _tileHighlightGameObject?.SetActive(false);

    		DisableHighlightedObjectsInRadius();

    		_visible = false;
        }

        /// <summary>
        /// When the mesh is dirty, rebuilds it, forces the outline to update, and re-collects
        /// resource highlights for the new area.
        /// </summary>
        private void Draw()
        {
            if (!_meshDirty)
                return;

            _mesh.Clear();
            MakeVertices(_mesh);
            MakeIndices(_mesh);
    		_highlightedObject.ForceUpdate();

    		RefreshHighlightedObjects();

            _meshDirty = false;
        }

        /// <summary>
        /// Lays out a grid of (size+1) by (size+1) corner points centred on the building's tile.
        /// Each point takes the higher of the water level and the terrain edge height, or the water
        /// level alone outside the world. Example: radius 2.3 rounds up to 3, giving size 7 and 64
        /// points spanning tileX-3 to tileX+4.
        /// </summary>
        private void MakeVertices(Mesh mesh)
        {
            var height = ManagerBehaviour<World>.instance.height;
            var water = ManagerBehaviour<World>.instance.water;
            var vertices = ListPool<Vector3>.Get();

            var size = Mathf.CeilToInt(_radius) * 2 + 1;   // one tile in the middle plus rest=2*radius*tileside
            int tileX, tileY;
            Tile.GetCoordinates(Tile.GetIndex(transform.position), out tileX, out tileY);

            for (var i = 0; i < size + 1; i++)
            {
                for (var j = 0; j < size + 1; j++)
                {
                    var x = tileX - size / 2 + j;
                    var y = tileY - size / 2 + i;
                    var h = water.waterLevel;

                    if (x >= 0 && x < World.Size && y >= 0 && y < World.Size)
                    {
                        h = Mathf.Max(h, height.GetEdgeHeightFloat(x, y));
                    }
                    // Shifted back half a tile on both axes, so neighbouring points bound a single
                    // tile.
                    var loc = new Vector3(x - 0.5f, h, y - 0.5f);
                    var offset = (0.003f + heightOffset) * Vector3.up;
                    // Converted into the child object's local space, so the mesh follows the
                    // building. The height offset is added after conversion.
                    var local = _meshFilter.transform.InverseTransformPoint(loc) + offset;
                    vertices.Add(local);
                }
            }

            mesh.SetVertices(vertices);

            ListPool<Vector3>.Return(vertices);
        }

        // connects vertices with triangles which are indexed
        private void MakeIndices(Mesh mesh)
        {
            // Uses the same size as MakeVertices, so that t = i*(size+1)+j addresses vertex row i,
            // column j. Cells whose tile distance from the centre is at least the rounded radius
            // are skipped, which trims the square to a round area. Example: with size 3, cell
            // (0,0) uses vertices t=0, r=1, tu=4 and ru=5.
            var radius = Mathf.CeilToInt(_radius);
            var size = radius * 2 + 1;   // one tile in the middle plus rest=2*radius*tileside
            
            var indices = ListPool<int>.Get();

            for (var i = 0; i < size; i++)
            {
                for (var j = 0; j < size; j++)
                {
                    if (Tile.Distance(j - size / 2, i - size / 2, 0, 0) >= radius)
                        continue;

                    var t = i * (size + 1) + j;
                    var r = t + 1;
                    var tu = t + size + 1;
                    var ru = tu + 1;

                    // Two triangles per cell, (tu, ru, r) and (r, t, tu), share the r–tu diagonal
                    // and have the same winding.
                    indices.Add(tu);
                    indices.Add(ru);
                    indices.Add(r);
                    indices.Add(r);
                    indices.Add(t);
                    indices.Add(tu);
                }
            }

            mesh.SetTriangles(indices, 0);

            ListPool<int>.Return(indices);
        }

        private void IterateThroughAffectedTiles(System.Action<int, int> handler)
        {
            // Passes the unrounded radius to Utils.GetIndicesForAoE, whereas the mesh uses the
            // radius rounded up.
            var indices = Utils.GetIndicesForAoE(Tile.GetIndex(transform.position), _radius);

            foreach (var tileIndex in indices)
            {
                int tileX, tileY;
                Tile.GetCoordinates(tileIndex, out tileX, out tileY);

                handler(tileX, tileY);
            }
        }

        /// <summary>
        /// Previews are shown at once. Other instances stay hidden until ShowTilehighlight or
        /// ChangeVisibility(true) is called.
        /// </summary>
        private void Start()
        {
            Initialize();
            if (_preview)
                ShowTilehighlight();
        }

        /// <summary>
        /// Returns the counts this overlay holds, so that highlights shared with other overlays
        /// stay correct.
        /// </summary>
        private void OnDestroy()
        {
            if (_visible)
            {
                DisableHighlightedObjectsInRadius();
            }
        }

        GameObject ICustomUpdateble.gameObject { get { return gameObject; } }
        bool ICustomUpdateble.isActiveAndEnabled { get { return isActiveAndEnabled; } }

        public void CustomUpdate()
        {
            // Still destroying and instantiation a building causes trouble
            if (!_tileHighlightGameObject)
                return;

    		if (!_visible)
    		{
    			return;
    		}

            // transform.hasChanged is reset here so that the next move is detected afresh.
            if (_preview && transform.hasChanged)
            {
                _meshDirty = true;
                transform.hasChanged = false;
            }

            // update radius from first enabled IAreaOfEffectProvider
            foreach (var provider in areaOfEffectProviders)
            {
                if (provider.isEnabled)
                {
                    // With no enabled provider, the radius stays as it was.
                    radius = provider.aoeRadius;
                    break;
                }
            }

            Draw();
        }

        /// <summary>
        /// Resets a preview's overlay to no world rotation every frame, so rotating the preview
        /// does not turn the grid.
        /// </summary>
        public void CustomLateUpdate()
        {
            if (_preview && _tileHighlightGameObject)
            {
                _tileHighlightGameObject.transform.rotation = Quaternion.identity;
            }
        }

        bool ICustomLateUpdatable.isActiveAndEnabled { get { return isActiveAndEnabled; } }
        UnityEngine.GameObject ICustomLateUpdatable.gameObject { get { return gameObject; } }

        /// <summary>
        /// Registers with the custom update manager for both the update and late-update loops each
        /// time the component is enabled.
        /// </summary>
        protected void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this as ICustomUpdateble);
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this as ICustomLateUpdatable);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /// <summary>
    /// This is the core component that implements the highlighting
    /// </summary>
    public class HighlightedObject : MonoBehaviour
    {
        /// <summary>
        /// Which layer the renderer need to be in to not be considered for highlighting. Usually this would be used for silouhette renderers that have to slightly expand from the actual mesh.
        /// </summary>
        public string ignoreLayer = "IgnoreHighlight";

        /// <summary>
        /// Which mesh filters does this highlight consider.
        /// </summary>
        public List<MeshFilter> filters = new List<MeshFilter>();

        /// <summary>
        /// At which width does the highlight get rendered.
        /// </summary>
        public int highlightWidth = 1;
        /// <summary>
        /// What is the brightness of the outline compared to the base color.
        /// </summary>
        public int highlightValue = 1;
        /// <summary>
        /// Base color of the outline.
        /// </summary>
        public Color highlightColor = Color.white;
        
        /// <summary>
        /// Strenght multiply for emphasis of the outline.
        /// </summary>
        [HideInInspector]
        public int highlightStrenght = 1;

        private Color _defaultHighlightColor;

        public int highlightCount = 0;

        /// <summary>
        /// Shared by every instance, because it is static.
        /// </summary>
        public static int MAX_HIGHLIGHT_VALUE = 100;


        private LazyComponentRef<ISpecialHighlightedObject> _specialHighlightedObject;
        public ISpecialHighlightedObject specialHighlightedObject => _specialHighlightedObject.Get(this);

        private void Awake()
        {
            // The inspector colour is captured before any code changes it, so
            // SetHighlightColorToDefault can restore it.
            _defaultHighlightColor = highlightColor;
        }

        private void OnEnable()
        {
            // Filters assigned in the inspector are kept; they are only gathered automatically
            // when the list is empty.
            if (filters.Count == 0)
            {
                LoadFilters();
            }

            // Mesh-based rendering is used only when an ISpecialHighlightedObject component exists
            // and asks for it.
            if (Utils.IsNull(specialHighlightedObject) || !specialHighlightedObject.useMeshBasedHighlightRendering)
            {
                HighlightsEffect.instance.RenderGameObjectHighlight(gameObject, filters, highlightWidth * highlightStrenght, highlightValue * highlightStrenght, highlightColor);
            }
            else
            {
                // The pooled list is returned straight after the call, so HighlightsEffect must
                // not keep a reference to it.
                var meshInfo = ListPool<KeyValuePair<Mesh, Matrix4x4>>.Get();
                specialHighlightedObject.GetMeshInfo(meshInfo);
                HighlightsEffect.instance.RenderMeshHighlight(gameObject, meshInfo, highlightWidth * highlightStrenght, highlightValue * highlightStrenght, highlightColor);
                ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(meshInfo);
            }
        }

        /// <summary>
        /// Forces Highlight object to reload filters and rerender highlight
        /// </summary>
        public void ForceUpdate()
        {
            HighlightsEffect.instance.StopHighlightRendering(gameObject);
            LoadFilters();
            HighlightsEffect.instance.RenderGameObjectHighlight(gameObject, filters, highlightWidth *highlightStrenght, highlightValue*highlightStrenght, highlightColor);
        }

        private void OnDisable()
        {
            HighlightsEffect.instance.StopHighlightRendering(gameObject);
        }

        private void OnDestroy()
        {
            HighlightsEffect.instance.StopHighlightRendering(gameObject);
        }
        /// <summary>
        /// Get all mesh filters under this object.
        /// Filter out any MeshFilter under any child that has IgnoreHighlight layer
        /// </summary>
        private void LoadFilters()
        {
            // Overwrites the list with every filter on this object and its children. The root
            // object is kept even if it is on the ignore layer.
            GetComponentsInChildren(filters);
            filters.RemoveAll(mf => mf.gameObject != this.gameObject && mf.gameObject.layer == LayerMask.NameToLayer(ignoreLayer));
        }

        public void SetHighlightColorToDefault()
        {
            highlightColor = _defaultHighlightColor;
        }
    }
}

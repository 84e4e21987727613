/*
 * Renders highlight data for registered objects into an off-screen texture that other shaders read
 * as _HighlightTex. Callers register a requester GameObject with its meshes and transforms plus a
 * width, value and color. Matrices are grouped per mesh and per requester, and each change only
 * marks the draw buffer dirty. In OnRenderImage, when the layer's Highlights settings are enabled,
 * a dirty buffer is rebuilt into one instanced draw per mesh and executed into the texture. The
 * source image is then passed through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class HighlightsEffect : MonoBehaviour
    {
        private Material _highlightsMaterial;
        private RenderTexture highlightTexture;

        /// <summary>
        /// Mesh, then requester, then world matrices; grouping by mesh lets one instanced draw
        /// cover every requester that uses that mesh.
        /// </summary>
        private Dictionary<Mesh,Dictionary<GameObject,List<Matrix4x4>>> _instanceDictionary = new Dictionary<Mesh,Dictionary<GameObject,List<Matrix4x4>>>();
        /// <summary>
        /// RebuildRenderBuffer looks up every requester found in _instanceDictionary here, so each
        /// requester with matrices needs an entry.
        /// </summary>
        private Dictionary<GameObject,HighlightData> _renderQueue = new Dictionary<GameObject, HighlightData>();
        private CommandBuffer _renderBuffer;
        /// <summary>
        /// Starts true so the first enabled frame builds the buffer; every mutator sets it, and
        /// only OnRenderImage clears it before rebuilding.
        /// </summary>
        private bool _renderBufferDirty = true;

        /// <summary>
        /// Scratch arrays shared by all meshes, sized to the largest per-mesh instance count seen
        /// so far; they grow but never shrink.
        /// </summary>
        private Matrix4x4[] _instancesArray;
        private float[] _highlightValue;
        private float[] _highlightWidth;
        private Vector4[] _highlightColor;
        private MaterialPropertyBlock _block;

        private class HighlightData
        {
            public int width;
            public int value;
            public Color color;
        }

        public PostProcessLayer layer;
        public static HighlightsEffect instance;
        private static Color clearColor = new Color(1f, 1f, 1f, 0f);

        private static readonly int highlightValue = Shader.PropertyToID("highlightValue");
        private static readonly int highlightWidth = Shader.PropertyToID("highlightWidth");
        private static readonly int highlightColor = Shader.PropertyToID("highlightColor");
        

        /// <summary>
        /// Sets the static instance, so the last Awake wins, and makes the main camera produce a
        /// depth texture.
        /// </summary>
        private void Awake()
        {
            instance = this;
            Camera.main.depthTextureMode |= DepthTextureMode.Depth;
            _renderBuffer = new CommandBuffer();
            _block = new MaterialPropertyBlock();
        }

        private void Start()
        {
            _highlightsMaterial = new Material(Shader.Find("Hidden/HighlightsObject"));
            _highlightsMaterial.enableInstancing = true;
        }

        /// <summary>
        /// Appends one TRS matrix per usable filter to the requester's list for that filter's mesh,
        /// then replaces the requester's highlight data. Filters that are null, not activeSelf or
        /// without a shared mesh are skipped. Repeated calls for the same requester add more
        /// matrices rather than replacing earlier ones, so call StopHighlightRendering first to
        /// replace them.
        /// </summary>
        public void RenderGameObjectHighlight(GameObject requester, List<MeshFilter> filters, int highlightWidth, int highlightValue, Color color)
        {
            HighlightData data = new HighlightData()
            {
                value = highlightValue,
                width = highlightWidth,
                color = color
            };

            foreach(MeshFilter filter in filters)
            {
                if(filter != null && filter.gameObject.activeSelf && filter.sharedMesh)
                {
                    Transform target = filter.transform;
                    // GetSafe has no fallback; the chained Add depends on it
                    // returning a usable inner dictionary and list.
                    _instanceDictionary.GetSafe(filter.sharedMesh).GetSafe(requester).Add(Matrix4x4.TRS(target.position, 
                        target.rotation, target.lossyScale));
                }
            }

            _renderQueue[requester] = data;
            _renderBufferDirty = true;
        }

        /// <summary>
        /// Works like RenderGameObjectHighlight but takes mesh/matrix pairs directly, with no null
        /// or activity checks.
        /// </summary>
        public void RenderMeshHighlight(GameObject requester, List<KeyValuePair<Mesh,Matrix4x4>> meshes, int highlightWidth, int highlightValue, Color color)
        {
            HighlightData data = new HighlightData()
            {
                value = highlightValue,
                width = highlightWidth,
                color = color
            };
            
            foreach(KeyValuePair<Mesh,Matrix4x4> pair in meshes)
            {
                _instanceDictionary.GetSafe(pair.Key).GetSafe(requester).Add(pair.Value); 
            }

            _renderQueue[requester] = data;
            _renderBufferDirty = true;
        }

        /// <summary>
        /// Removes the requester's data and its matrices under every mesh. Mesh keys left with an
        /// empty inner dictionary stay, and RebuildRenderBuffer skips them because their count sums
        /// to zero. The buffer is marked dirty even if the requester was absent.
        /// </summary>
        public void StopHighlightRendering(GameObject requester)
        {
            if(_renderQueue.TryGetValue(requester, out HighlightData data))
            {
                _renderQueue.Remove(requester);

                foreach(KeyValuePair<Mesh,Dictionary<GameObject,List<Matrix4x4>>> kvp1 in _instanceDictionary)
                {
                    kvp1.Value.Remove(requester);
                }
            }

            _renderBufferDirty = true;
        }

        public void ClearRenderQueue()
        {
            _renderBufferDirty = true;
            _renderQueue.Clear();
            _instanceDictionary.Clear();
        }

        /// <summary>
        /// Example: a mesh where requester A holds two matrices and B holds one gives meshCount 3.
        /// Slots 0 and 1 get A's value, width and color, slot 2 gets B's, and one DrawMeshInstanced
        /// call draws all three with submesh 0 and pass 0.
        /// </summary>
        private void RebuildRenderBuffer()
        {
            _renderBuffer.Clear();

            foreach(KeyValuePair<Mesh,Dictionary<GameObject,List<Matrix4x4>>> kvp1 in _instanceDictionary)
            {
                int meshCount = kvp1.Value.Sum(kvp => kvp.Value.Count);
                if(meshCount > 0)
                {
                    if(_instancesArray == null)
                    {
                        _instancesArray = new Matrix4x4[meshCount];
                        _highlightValue = new float[meshCount];
                        _highlightWidth = new float[meshCount];
                        _highlightColor = new Vector4[meshCount];
                    }
                    else if(_instancesArray.Length < meshCount)
                    {
                        System.Array.Resize(ref _instancesArray, meshCount);
                        System.Array.Resize(ref _highlightValue, meshCount);
                        System.Array.Resize(ref _highlightWidth, meshCount);
                        System.Array.Resize(ref _highlightColor, meshCount);
                    }

                    int currentCount = 0;
                    foreach(KeyValuePair<GameObject,List<Matrix4x4>> kvp2 in kvp1.Value)
                    {
                        foreach(Matrix4x4 m in kvp2.Value)
                        {
                            _instancesArray[currentCount] = m;

                            HighlightData data = _renderQueue[kvp2.Key];
                            _highlightValue[currentCount] = data.value;
                            _highlightWidth[currentCount] = data.width;
                            _highlightColor[currentCount] = new Vector4(data.color.r, data.color.g, data.color.b, data.color.a);
                            
                            ++currentCount;
                        }
                    }

                    // Only the first meshCount entries are drawn; later slots may still hold data
                    // from a larger mesh group.
                    _block.Clear();
                    _block.SetFloatArray(highlightValue, _highlightValue);
                    _block.SetFloatArray(highlightWidth, _highlightWidth);
                    _block.SetVectorArray(highlightColor, _highlightColor);
                    _renderBuffer.DrawMeshInstanced(kvp1.Key, 0, _highlightsMaterial, 0, _instancesArray, meshCount, _block);
                }
            }
        }

        private void ValidateResources()
        {
            // Recreates the target when the screen size changes; point filtering stops
            // neighbouring highlight texels from being interpolated.
            if (highlightTexture == null || highlightTexture.width != Screen.width  || highlightTexture.height != Screen.height)
            {
                if(highlightTexture != null)
                {
                    Destroy(highlightTexture);
                }

                highlightTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
                highlightTexture.filterMode = FilterMode.Point;
                highlightTexture.Create();
            }
        }

        /// <summary>
        /// ImageEffectOpaque runs this after opaque geometry and before transparent objects.
        /// </summary>
        [ImageEffectOpaque]
        public void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            ValidateResources();
            Highlights s = layer.GetSettings<Highlights>();
            if (s && s.enabled)
            {
                // Clears color and depth to transparent white, then binds the texture's own color
                // and depth buffers so the instanced draws write into them.
                Graphics.SetRenderTarget(highlightTexture);
                GL.Clear(true, true, clearColor);
                Graphics.SetRenderTarget(highlightTexture.colorBuffer, highlightTexture.depthBuffer);

                if(_renderBufferDirty)
                {
                    _renderBufferDirty = false;
                    RebuildRenderBuffer();
                }
                Graphics.ExecuteCommandBuffer(_renderBuffer);

                Graphics.SetRenderTarget(null);
                Shader.SetGlobalTexture("_HighlightTex", highlightTexture);
            }

            // The image is copied through unchanged, even when highlights are disabled.
            Graphics.Blit(src, dst);
        }

        protected virtual void OnDestroy()
        {
            if(_highlightsMaterial)
            {
                Destroy(_highlightsMaterial);
            }

            if(highlightTexture)
            {
                Destroy(highlightTexture);
            }
        }
    }
}

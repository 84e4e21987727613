/*
 * Runs a ping-pong compute simulation on two square RenderTextures, with an optional
 * post-processing pass and an optional CPU readback. The constructor builds the textures, stores
 * the kernel names, creates a GPUReadback when asked and runs the init kernel on both frames.
 * Callers register named textures, floats and vectors. Dispatch uploads textures marked dirty,
 * binds everything and runs the main kernel from the front buffer into the back buffer. It then
 * post-processes that result, enqueues it for readback and swaps, so the newly written frame
 * becomes the front buffer. Update must be called regularly so asynchronous readbacks reach
 * resultData.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;


namespace ProjectAutomata
{
    //Wrapper for GPU compute shaders. Shaders used for simulation or stylization purpose can use this class to perform their computations
    // This class also manages the computation of the post processing shader and facilitates the readback of the resulting render texture //
    public class ComputeWrapper : System.IDisposable
    {
        /// <summary>
        /// After each Dispatch swaps, this is the frame just computed; it is also the Input of the
        /// next Dispatch.
        /// </summary>
        public RenderTexture frontBuffer { get {  return _frames[_currentFrameIndex]; } }
        /// <summary>
        /// Target of the next Dispatch; with two frames the indices simply alternate 0 and 1.
        /// </summary>
        public RenderTexture backBuffer { get {  return _frames[_nextFrameIndex]; } }
        public Texture resultTexture { get { return _postprocessFrame;  } }
        /// <summary>
        /// Yields a default, uncreated NativeArray when readback was disabled in the constructor.
        /// </summary>
        public NativeArray<Color32> resultData { get { return _requestQueue?.latestData ?? default; } }

        /// <summary>
        /// Every dispatch uses inputSize / blockSize thread groups per axis with integer division;
        /// for inputSize 100 and block 8 that gives 12 groups.
        /// </summary>
        public Vector3Int blockSize { get { return _blockSize; } set { _blockSize = value; } }
        public bool hasAutomaticReadback { get { return _requestQueue != null; } }

        public void Update()
        {
            // Lets the readback strategy collect finished asynchronous requests; without it the
            // async path only updates during the next Dispatch.
            _requestQueue?.Update();
        }

        /// <summary>
        /// Wraps modulo the frame count: 0 gives 1 and 1 gives 0.
        /// </summary>
        private int _nextFrameIndex { get { return (_currentFrameIndex + 1) % _frames.Length; } }

        private ComputeShader _computeShader;
        private RenderTexture[] _frames = new RenderTexture[2];
        private RenderTexture _postprocessFrame;
        private int _currentFrameIndex;
        private Vector3Int _blockSize = new Vector3Int(8, 8, 1);
        private int _inputSize;
        /// <summary>
        /// CPU-side textures; edits reach the GPU only through Apply, which ApplyDirty does for
        /// names in _dirtyTextures.
        /// </summary>
        private Dictionary<string, Texture2D> _textureData = new Dictionary<string, Texture2D>();
        private Dictionary<string, Texture> _bufferData = new Dictionary<string, Texture>();
        /// <summary>
        /// Floats and vectors are set shader-wide with SetFloat and SetVector, not per kernel, and
        /// stay set until overwritten.
        /// </summary>
        private Dictionary<string, float> _numberData = new Dictionary<string, float>();
        private Dictionary<string, Vector4> _vectorData = new Dictionary<string, Vector4>();
        private HashSet<string> _dirtyTextures = new HashSet<string>();
        private string _initKernelName = "";
        private string _mainKernelName = "";
        private string _postprocessKernelName = "";
        private string _importKernelName = "";
        private TextureFormat _importFormat;
        private GPUReadback _requestQueue;
        /// <summary>
        /// Transparent black pixels that InitTexture uses to clear each new Texture2D, so it must
        /// exist before any texture is created.
        /// </summary>
        private Color[] _emptyArray;

        public ComputeWrapper(ComputeShader shader, int inputSize,string initKernel,string mainKernel, RenderTextureFormat[] frameFormats, string postprocessKernel, RenderTextureFormat[] postProcessFormats, string importKernel, TextureFormat importFormat, bool enableReadback)
        {
            // prepare empty array for initialization
            _emptyArray = new Color[inputSize * inputSize];

            for (int i = 0; i < inputSize * inputSize; i++)
            {
                _emptyArray[i] = new Color(0, 0, 0, 0);
            }

            // Store parameters
            _computeShader = shader;
            _inputSize = inputSize;


            // Create frame buffers for output, compute
            Debug.Log("Creating Frames");
            // Both frames take the first supported format from the same list, so they always
            // match.
            _frames[0] = InitRenderTexture(_inputSize, frameFormats);
            _frames[1] =  InitRenderTexture(_inputSize, frameFormats);
          
            // Create frame buffer for post processing output
            Debug.Log("Creating Post processing");
            _postprocessFrame = InitRenderTexture(_inputSize, postProcessFormats);

            // output debug messages if buffers werent created as expected  
            if (_frames[0] == null || _frames[1] == null || !_frames[0].IsCreated() || !_frames[1].IsCreated())
            { 
                Debug.LogError("ComputeWrapper Error: Could not create RenderTextures for frames");
            }

            if (_postprocessFrame == null || !_postprocessFrame.IsCreated())
            {
                Debug.LogError("ComputeWrapper Error: Could not create RenderTextures for postprocessing");
            }

            // store the remaining parameters
            _mainKernelName = mainKernel;
            _postprocessKernelName = postprocessKernel;
            _initKernelName = initKernel;
            _importKernelName = importKernel;
            _importFormat = importFormat;

            // prepare GPU readback layer
            if (enableReadback)
                _requestQueue = new GPUReadback(_inputSize, TextureFormat.ARGB32, SystemInfo.supportsAsyncGPUReadback);

            // Runs last because it needs the frames and the init kernel name stored above.
            Init();
        }

        #region Data registration functions
        // Functions for registering data to use as shader inputs

        public Texture2D RegisterTexture(string name, TextureFormat[] formats)
        {
            Debug.Log("Registering texture: " + name);
            // Returns null when none of the formats is supported; the null is still stored under
            // the name.
            Texture2D tex = InitTexture(_inputSize, formats);

            if (tex ==null)
                Debug.LogError("ComputeWrapper Error: failed to register texture with name " + name);

            // Registering an existing name replaces the previous texture.
            _textureData[name] = tex;
            return tex;
        }
        public void RegisterTexture(string name, Texture2D tex)
        {
            Debug.Log("Registering texture: " + name);
            _textureData[name] = tex;
        }

        public void RegisterBuffer(string name, Texture tex)
        {
            Debug.Log("Registering buffer: " + name);
            _bufferData[name] = tex;
        }

        public void SetNumber(string name, float value)
        {
            _numberData[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            _vectorData[name] = value;
        }

        #endregion

        #region Data access functions
        // Functions providing direct access to shader data

        public Color ReadPixel(string name, Vector2Int coords)
        {
            // Reads the CPU copy, not the simulation frames; a missing texture yields black.
            return GetTexture(name)?.GetPixel(coords.x, coords.y) ?? Color.black;
        }
        public void WritePixel(string name, Vector2Int coords, Color color)
        {
            GetTexture(name)?.SetPixel(coords.x, coords.y, color);
            // Marking dirty defers the GPU upload to the next Dispatch, so many pixel writes cost
            // one Apply.
            MarkDirty(name);
        }

        public void WritePixels(string name, Color[] pixels)
        {
            GetTexture(name)?.SetPixels(pixels);
            MarkDirty(name);
        }

        public void SetTextureData<T>(string name, NativeArray<T> textureData) where T : struct
        {
            // LoadRawTextureData needs the array's byte size to match the texture's format and
            // size.
            GetTexture(name).LoadRawTextureData(textureData);
            MarkDirty(name);
        }

        public void MarkDirty(string name)
        {
            _dirtyTextures.Add(name);
        }

        public NativeArray<T> GetTextureData<T>(string name) where T : struct
        {
            // Returns a view of the texture's CPU memory; writes to it reach the GPU only after
            // MarkDirty and the next Dispatch.
            return GetTexture(name).GetRawTextureData<T>();
        }

        #endregion

        #region Public execution functions
        // Functions that perform computation actions

        public void Dispatch(Action callback = null)
        {
            // Uploads pending CPU edits first so the kernel reads current data.
            ApplyDirty();
            int kernelId = _computeShader.FindKernel(_mainKernelName);

            // Reads the last frame and writes the next, so a kernel never reads and writes the
            // same texture.
            _computeShader.SetTexture(kernelId, "Output", backBuffer);
            _computeShader.SetTexture(kernelId, "Input", frontBuffer);

            foreach (KeyValuePair<string, Texture2D> texture in _textureData)
            {
                _computeShader.SetTexture(kernelId, texture.Key, texture.Value);
            }

            foreach (KeyValuePair<string, Texture> texture in _bufferData)
            {
                _computeShader.SetTexture(kernelId, texture.Key, texture.Value);
            }

            // Scalars are set after textures; the order does not matter to the kernel because all
            // are bound before the Dispatch call.
            ApplyData();
            _computeShader.Dispatch(kernelId, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);

            // dispatch optional post processing step
            if (_postprocessKernelName.Length > 0)
                DispatchPostProcessing(backBuffer);

            // dispatch automatic GPU readback
            _requestQueue?.Enqueue(_postprocessKernelName.Length > 0 ? _postprocessFrame : backBuffer, callback);
            // Swaps last so frontBuffer, ReadLastFrameCopy and the next Dispatch all see the new
            // frame.
            SwapBuffers();
        }

        private void DispatchPostProcessing(Texture input)
        {
            // Binds the same registered textures as the main kernel, since each kernel has its own
            // texture bindings.
            int kernelId = _computeShader.FindKernel(_postprocessKernelName);
            foreach (KeyValuePair<string, Texture2D> texture in _textureData)
            {
                _computeShader.SetTexture(kernelId, texture.Key, texture.Value);
            }

            foreach (KeyValuePair<string, Texture> texture in _bufferData)
            {
                _computeShader.SetTexture(kernelId, texture.Key, texture.Value);
            }

            _computeShader.SetTexture(kernelId, "PostProcessOutput", _postprocessFrame);
            _computeShader.SetTexture(kernelId, "PostProcessInput", input);

            _computeShader.Dispatch(kernelId, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
        }

        public Texture2D ReadLastFrameCopy(TextureFormat format)
        {
            // Creates a new Texture2D on every call, cleared and then overwritten with the current
            // front buffer, a synchronous GPU read.
            Texture2D texture = InitTexture(_inputSize, new TextureFormat[] { format });
            ReadFromGPU(frontBuffer, texture);
            return texture;
        }

        public void ImportFrame(Color[] pixels)
        {
            // The imported pixels go into frontBuffer, so the next Dispatch uses them as Input; a
            // new staging texture is created on each call.
            if (!string.IsNullOrEmpty(_importKernelName))
            {

                Texture2D importTexture = InitTexture(_inputSize, new TextureFormat[] { _importFormat });
                importTexture.SetPixels(pixels);
                importTexture.Apply();

                int kernelId = _computeShader.FindKernel(_importKernelName);
                _computeShader.SetTexture(kernelId, "ImportInput", importTexture);
                _computeShader.SetTexture(kernelId, "ImportOutput", frontBuffer);
                _computeShader.Dispatch(kernelId, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);

            }
            else
            {
                Debug.LogError("Import kernel is not present, cannot import data");
            }
        }

        public void ReadFromGPU(RenderTexture gpuTex, Texture2D texture)
        {
            // ReadPixels copies from the active RenderTexture, so it is set for the read and reset
            // to null afterwards.
            RenderTexture.active = gpuTex;
            // Copies an area the size of the destination texture from the origin.
            texture.ReadPixels(new Rect(0, 0, (float)texture.width, (float)texture.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;
        }


        #endregion


        public void Dispose()
        {
            // The readback is disposed before the frames it may still be reading are released.
            _requestQueue?.Dispose();
            _frames[0].Release();
            _frames[1].Release();
            if (_postprocessFrame != null)
                _postprocessFrame.Release();
        }


        #region Private setup functions

        // Functions for setting up the Compute Wrapper object

        private void Init()
        {
            int kernelId = _computeShader.FindKernel(_initKernelName);
            Debug.Log(string.Format("Dispatching init kernel with id: {0}", kernelId));
            // The init kernel runs once per frame, rebinding Output, so both buffers start in the
            // same initial state before the first swap.
            _computeShader.SetTexture(kernelId, "Output", backBuffer);
            _computeShader.Dispatch(kernelId, _inputSize/_blockSize.x, _inputSize/_blockSize.y, 1);
            _computeShader.SetTexture(kernelId, "Output", frontBuffer);
            _computeShader.Dispatch(kernelId, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
        }

        private Texture2D InitTexture(int size, TextureFormat[] formats)
        {
            Texture2D tex = null;
            foreach (TextureFormat format in formats)
            {
                if (SystemInfo.SupportsTextureFormat(format))
                {
                    // Linear texture without mipmaps; the first supported format in the list wins.
                    tex = new Texture2D(size, size, format, false, true);
                    // Point filtering keeps each texel distinct when sampled.
                    tex.filterMode = FilterMode.Point;
                    tex.SetPixels(_emptyArray);
                    tex.Apply();
                    break;
                }

                else
                {
                    Debug.Log(string.Format("Could not create texture with format {0}", format));
                }

            }

            if (tex == null)
                return null;

            return tex;
        }

        private RenderTexture InitRenderTexture(int size, RenderTextureFormat[] formats)
        {
            RenderTexture rt = null;

            for (int i = 0; i < formats.Length; i++)
            {
                if (SystemInfo.SupportsRenderTextureFormat(formats[i]))
                {
                    // No depth buffer and linear colour space; random write lets compute kernels
                    // write into it.
                    rt = new RenderTexture(size, size, 0, formats[i], RenderTextureReadWrite.Linear)
                    {
                        enableRandomWrite = true
                    };
                    rt.filterMode = FilterMode.Point;
                    rt.Create();
                    break;
                }
                else
                {
                    // Each unsupported format is logged before the next one is tried; if none is
                    // supported the method returns null.
                    Debug.LogError(string.Format("Unsupported RenderTexture format {0}, trying fallback format", formats[i]));
                }
            }

            if (rt != null)
                rt.IsCreated();

            return rt;
        }

        #endregion

        #region Private execution functions

        private void ApplyDirty()
        {
            foreach (string dirtyTexture in _dirtyTextures)
            {
                // The null check skips names whose registration stored a null texture.
                _textureData[dirtyTexture]?.Apply();
            }

            // Clearing ensures each texture is uploaded once per batch of edits.
            _dirtyTextures.Clear();
        }

        private void ApplyData()
        {
            foreach (KeyValuePair<string, float> numberEntry in _numberData)
            {
                _computeShader.SetFloat(numberEntry.Key, numberEntry.Value);
            }

            foreach (KeyValuePair<string, Vector4> vectorEntry in _vectorData)
            {
                _computeShader.SetVector(vectorEntry.Key, vectorEntry.Value);
            }
        }

        private void SwapBuffers()
        {
            _currentFrameIndex = (_currentFrameIndex + 1) % _frames.Length;
        }

        #endregion

        public Texture2D GetTexture(string name)
        {
            Texture2D tex = null;

            // An unknown name is logged and yields null, which callers using ?. turn into no-ops.
            if(!_textureData.TryGetValue(name, out tex))
            {
                Debug.LogError("Compute Handler: Trying to read from a non-exising texture");
            }

            return tex;
        }




    }
}

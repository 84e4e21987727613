/*
 * Reads a texture into CPU memory synchronously inside Enqueue, so latestData is current and the
 * callback has run when Enqueue returns; UpdateData has nothing to do.
 */
using System;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use GetPixels to readback the data of a RenderTexture
    /// </summary>
    public class OnDemandGPUReadbackStrategy : GPUReadbackStrategy
    {
        private Texture2D _readbackTexture;
        protected NativeArray<Color32> _data;

        public OnDemandGPUReadbackStrategy(int dataSize, TextureFormat format) : base(dataSize)
        {
            _data = new NativeArray<Color32>(dataSize * dataSize, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            // Staging texture for ReadPixels, in the format given by GPUReadback.
            _readbackTexture = new Texture2D(dataSize, dataSize, format, false);
            _readbackTexture.filterMode = FilterMode.Point;
        }

        public override NativeArray<Color32> latestData => _data;

        public override void Dispose()
        {
            _data.Dispose();
        }

        public override void UpdateData()
        {
        }

        public override void Enqueue(Texture texture, Action callback = null)
        {
            if (texture is RenderTexture renderTexture)
            {
               RenderTexture.active = renderTexture;
                // ReadPixels copies from the active RenderTexture, a dataSize square from the
                // origin.
                _readbackTexture.ReadPixels(new Rect(0, 0, _dataSize, _dataSize), 0, 0);
                _readbackTexture.Apply();
                // CopyFrom needs equal lengths, which holds because both sides have dataSize
                // squared pixels.
                _data.CopyFrom(_readbackTexture.GetPixels32());
                RenderTexture.active = null;

                callback?.Invoke();
            }
            else if(texture is Texture2D texture2D)
            {
                // Applies pending CPU edits, then copies the raw bytes as Color32, so the texture
                // must hold exactly dataSize squared four-byte pixels; other texture types are
                // ignored and the callback is not run.
                texture2D.Apply();
                texture2D.GetRawTextureData<Color32>().CopyTo(_data);
                
                callback?.Invoke();
            }
            
        }
    }
}

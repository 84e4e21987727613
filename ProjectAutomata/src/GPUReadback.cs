/*
 * Picks a readback strategy once at construction and forwards every call to it. The asynchronous
 * strategy is used when allowAsync is set; otherwise a synchronous copy uses the given format.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// Class to read data
    /// </summary>
    public class GPUReadback: IGPUReadbackQueue
    {
        /// <summary>
        /// Same buffer the strategy fills; with the asynchronous strategy it changes only when
        /// Update or Enqueue collects a result.
        /// </summary>
        public NativeArray<Color32> latestData => gpuReadbackStrategy.latestData;


        private GPUReadbackStrategy gpuReadbackStrategy;

        public GPUReadback(int dataSize, TextureFormat format, bool allowAsync)
        {
            if (allowAsync)
            {
                gpuReadbackStrategy = new AsyncGPUReadbackStrategy(dataSize);
            }
            else
            {
                gpuReadbackStrategy = new OnDemandGPUReadbackStrategy(dataSize, format);
            }
        }
            
        public void Update()
        {
            // Needed by the asynchronous strategy to collect finished requests; the on-demand
            // strategy does nothing here.
            gpuReadbackStrategy.UpdateData();
        }

        /// <summary>
        /// Add texture readback to queue.
        /// </summary>
        /// <param name="texture"></param>
        public void Enqueue(Texture texture, Action callback = null)
        {
            gpuReadbackStrategy.Enqueue(texture, callback);
        }

        public void Dispose()
        {
            gpuReadbackStrategy.Dispose();
        }
    }
}

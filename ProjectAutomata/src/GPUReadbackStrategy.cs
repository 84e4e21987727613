/*
 * Base for readback strategies: stores the side length of the square data and declares the
 * latest-data, update, enqueue and dispose operations that each subclass implements.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public abstract class GPUReadbackStrategy: IGPUReadbackQueue
    {
        protected readonly int _dataSize;

        public GPUReadbackStrategy(int dataSize)
        {
            _dataSize = dataSize;
        }

        public abstract Unity.Collections.NativeArray<Color32> latestData { get; }
        public abstract void UpdateData();
        public abstract void Enqueue(Texture texture, Action callback = null);
        public abstract void Dispose();
    }
}

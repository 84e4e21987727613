/*
 * Keeps a persistent Color32 buffer of dataSize squared entries and fills it from at most one
 * pending asynchronous GPU readback request. Enqueue first collects a finished request and blocks
 * on any request still pending. It then starts a new request. UpdateData, called later, copies a
 * finished result into the buffer and drops the request. latestData therefore lags the most recent
 * Enqueue until UpdateData runs after that request completes.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class AsyncGPUReadbackStrategy : GPUReadbackStrategy
    {
        private NativeArray<Color32> _result;
        private AsyncGPUReadbackRequest? _activeRequest;
        
        public AsyncGPUReadbackStrategy(int dataSize) : base(dataSize)
        {
            // Zero-filled, so latestData reads as all-zero pixels until the first successful
            // readback lands.
            _result = new NativeArray<Color32>(dataSize * dataSize, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        }

        public override NativeArray<Color32> latestData => _result;

        public override void UpdateData()
        {
            if (_activeRequest.HasValue)
            {
                // A failed request is dropped without touching _result, so the previous data stays
                // visible.
                if (_activeRequest.Value.hasError || _activeRequest.Value.done)
                {
                    if (_activeRequest.Value.done && !_activeRequest.Value.hasError)
                    {
                        _result.CopyFrom(_activeRequest.Value.GetData<Color32>(0));
                    }

                    _activeRequest = null;
                }
            }
        }

        public override void Enqueue(Texture texture, Action callback = null)
        {
            UpdateData();
            
            if (_activeRequest.HasValue)
            {
                // Blocking here keeps the number of outstanding requests at one, at the cost of
                // stalling when the GPU is behind.
                _activeRequest.Value.WaitForCompletion();
                UpdateData();
            }
            
            _activeRequest = AsyncGPUReadback.Request(texture, 0, callback != null ? _ => callback() : (Action<AsyncGPUReadbackRequest>) null);
            
            // Update needs to be called after the enqueue call for the next frame because error and done are always false at this point
        }

        public override void Dispose()
        {
            _result.Dispose();
            _activeRequest?.WaitForCompletion();
        }
    }
}

/*
 * Keeps a queue of asynchronous GPU readbacks of textures and one persistent Color32 buffer
 * holding the pixels of the latest readback that succeeded. Callers enqueue textures and then poll
 * GetLatestData, which checks only the oldest request on each call.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class AsyncReadbackQueue : IDisposable
    {
        /// <summary>
        /// The same array is returned on every poll; a failed request leaves its earlier contents
        /// in place.
        /// </summary>
        private NativeArray<Color32> _result;
        
        private Queue<AsyncGPUReadbackRequest> _requestQueue = new Queue<AsyncGPUReadbackRequest>();
        
        public AsyncReadbackQueue(int size)
        {
            _result = new NativeArray<Color32>(size, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        }

        public NativeArray<Color32> GetLatestData()
        {
            if(_requestQueue.Count > 0)
            {
                var request = _requestQueue.Peek();
                // A pending head blocks later requests, even finished ones, so they are retired in
                // order, at most one per call.
                if(request.hasError || request.done)
                {
                    // Request が終わったとき、 Queue から削除する
                    _requestQueue.Dequeue();

                    if(request.done && !request.hasError)
                    {
                        // CopyFrom needs equal lengths, so the constructor's size should match the
                        // texture's pixel count.
                        _result.CopyFrom(request.GetData<Color32>());
                    }
                }
            }

            return _result;
        }

        public void Enqueue(Texture texture)
        {
            _requestQueue.Enqueue(
                AsyncGPUReadback.Request(texture)
            );
        }

        public void Dispose()
        {
            _result.Dispose();
            _requestQueue.Clear();
            
        }
    }
}

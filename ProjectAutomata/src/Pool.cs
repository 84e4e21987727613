/*
 * Keeps a queue of pre-built T instances so that callers can take objects and hand them back
 * instead of allocating new ones. The constructor fills the queue at once. Get dequeues from the
 * head and refills in batches when the queue is empty. Recycle runs the optional reset callback
 * before putting the object back at the tail.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace ProjectAutomata
{
    public class Pool<T> where T : new() 
    {
        private const int DEFAULT_CAPACITY = 16;

        private readonly Queue<T> _pool;
        private readonly Action<T> _recycle;

        /// <summary>
        /// A zero or negative initialCapacity falls back to 16, so a pool built with defaults holds
        /// 16 fresh instances right away.
        /// </summary>
        public Pool(int initialCapacity = 0, Action<T> recycle = null)
        {
            if (initialCapacity <= 0)
            {
                initialCapacity = DEFAULT_CAPACITY;
            }

            _pool = new Queue<T>(initialCapacity);
            Grow(initialCapacity);
            _recycle = recycle;
        }

        /// <summary>
        /// When the queue is empty, growCount new instances are added and the first is returned. A
        /// growCount of zero or less logs an error and returns default(T) instead.
        /// </summary>
        public T Get(int growCount = DEFAULT_CAPACITY)
        {
            if (_pool.Count == 0)
            {
                if (growCount <= 0)
                {
                    Debug.LogErrorFormat("Empty pool {0}.", typeof(T));
                    return default(T);
                }

                Grow(growCount);
            }

            return _pool.Dequeue();
        }

        public void Recycle(T obj)
        {
            // The reset runs before the enqueue, so the next Get never sees the object's old
            // state.
            _recycle?.Invoke(obj);
            _pool.Enqueue(obj);
        }
        
        private void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _pool.Enqueue(new T());
            }
        }
    }
}

/*
 * Shares one pool of priority queues per value and priority type pair, with values limited to
 * IPriorityQueueValue implementers. Return clears each queue before it can be handed out again,
 * and GetIfNull borrows only for a null variable.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public static class PriorityQueuePool<TValue, TPriority> where TValue : IPriorityQueueValue<TPriority>
    {
        private static ObjectPool<PriorityQueue<TValue, TPriority>> pool = new ObjectPool<PriorityQueue<TValue, TPriority>>(
            () => new PriorityQueue<TValue, TPriority>(), 
            pq => pq.Clear());

        public static PriorityQueue<TValue, TPriority> Get()
        {
            return pool.Get();
        }

        public static void Return(PriorityQueue<TValue, TPriority> obj)
        {
            pool.Return(obj);
        }

        public static void GetIfNull(ref PriorityQueue<TValue, TPriority> pq)
        {
            if (pq == null)
                pq = Get();
        }
    }

}

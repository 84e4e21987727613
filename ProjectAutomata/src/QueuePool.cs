/*
 * Shares one pool of queues per element type. Returned queues are cleared, and GetIfNull borrows
 * only when the given variable is null.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{

    public static class QueuePool<T>
    {
        private static ObjectPool<Queue<T>> pool = new ObjectPool<Queue<T>>(() => new Queue<T>(), queue => queue.Clear());

        public static Queue<T> Get()
        {
            return pool.Get();
        }

        public static void Return(Queue<T> obj)
        {
            pool.Return(obj);
        }

        public static void GetIfNull(ref Queue<T> queue)
        {
            if (queue == null)
                queue = Get();
        }
    }

}

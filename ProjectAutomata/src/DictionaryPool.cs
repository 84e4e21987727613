/*
 * Keeps one shared pool of dictionaries per key and value type pair. Get borrows a dictionary and
 * Return puts it back, instead of allocating a new one each time.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{

    public static class DictionaryPool<TKey, TValue>
    {
        /// <summary>
        /// The return callback clears each dictionary as it goes back, so a later Get hands it out
        /// empty.
        /// </summary>
        private static ObjectPool<Dictionary<TKey, TValue>> pool = new ObjectPool<Dictionary<TKey, TValue>>(
            () => new Dictionary<TKey, TValue>(),
            dict => dict.Clear());

        public static Dictionary<TKey, TValue> Get()
        {
            return pool.Get();
        }

        public static void Return(Dictionary<TKey, TValue> obj)
        {
            pool.Return(obj);
        }

        public static void GetIfNull(ref Dictionary<TKey, TValue> dict)
        {
            if (dict == null)
                dict = Get();
        }
    }
}

/*
 * Shares one pool of hash sets per element type. Get borrows a set and Return clears it and puts
 * it back. Use wraps the borrowed set in a disposable handle, so a using block returns the set
 * when it exits.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{

    public static class HashSetPool<T>
    {
        private static ObjectPool<HashSet<T>> pool = new ObjectPool<HashSet<T>>(() => new HashSet<T>(), lst => lst.Clear());

        public static HashSet<T> Get()
        {
            return pool.Get();
        }

        public static void Return(HashSet<T> obj)
        {
            pool.Return(obj);
        }

        public static void GetIfNull(ref HashSet<T> set)
        {
            // A non-null set is left untouched, so calling this before each use borrows at most
            // once per variable.
            if (set == null)
                set = Get();
        }

        /// <summary>
        /// Hands out a set for a using block; disposing the handle returns the set.
        /// </summary>
        public static Handle Use(out HashSet<T> set)
        {
            set = Get();
            return new Handle(set);
        }

        /// <summary>
        /// The handle only holds the set reference, and being a struct it adds no heap allocation
        /// to the borrow.
        /// </summary>
        public struct Handle : System.IDisposable
        {
            private readonly HashSet<T> _set;

            public Handle(HashSet<T> set)
            {
                _set = set;
            }

            public void Dispose()
            {
                Return(_set);
            }
        }
    }

}

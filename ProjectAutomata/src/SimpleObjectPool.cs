/*
 * Pools instances of any type with a parameterless constructor. Unlike the collection pools it
 * resets nothing on return, so returned objects keep their state.
 */
using System;

namespace ProjectAutomata
{
    public static class SimpleObjectPool<T> where T: new()
    {
        static ObjectPool<T> pool = new ObjectPool<T>(() => Activator.CreateInstance<T>());

        public static T Get()
        {
            return pool.Get();
        }

        public static void Return(T obj)
        {
            pool.Return(obj);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Spatial lookup of T objects within a world of size worldSize. Objects are inserted and
    /// removed, fetched at a grid position, or searched within a radius using an optional filter
    /// and an amount limit.
    /// </summary>
    public interface ISpatialCollection2D<T>
    {
        int worldSize { get; }
        void Insert(T obj);
        void Remove(T obj);
        T Get(int posX, int posY, List<T> result = null);
        void Clear();
        bool SearchObjects(int posX, int posY, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1);
    }
}

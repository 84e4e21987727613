/*
 * Serializable record of a tile index with a layer byte and a quadrants byte.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public struct LockInfo
    {
        public int tile;
        public byte layer;
        public byte quadrants;
    }
}

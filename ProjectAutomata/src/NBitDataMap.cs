/*
 * Packs nBits flags per cell into uint words, row by row. Row y starts at word y * nBits *
 * World.RegionCount, and cell x occupies bits x * nBits through x * nBits + nBits - 1 within that
 * row. Reads outside the array return false, and writes outside it are ignored.
 */
using ProjectAutomata;
using UnityEngine;

[System.Serializable]
public class NBitDataMap
{
    public uint[] data;

    public readonly int nBits;

    public void Init()
    {
    }

    public NBitDataMap(int nBits)
    {
        this.nBits = nBits;
        this.data = new uint[World.RegionCount * nBits * World.Size];
    }

    public void Clear()
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = 0;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool Get(int index, int bitNum)
    {
        // The flat index is split using World.Size as the row width; with width 64, index 130 is x
        // 2, y 2.
        var x = index % World.Size;
        var y = index / World.Size;

        return Get(x, y, bitNum);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool Get(int x, int y, int bitNum)
    {
        // Example with nBits 2, x 20 and bitNum 1: bit 41, so word 1 of the row, bit 9 within it.
        var bit = x * nBits + bitNum;

        var arrIdx = bit / 32 + y * nBits * World.RegionCount;

        if (arrIdx < 0 || arrIdx >= data.Length)
        {
            return false;
        }

        return (data[arrIdx] & 1 << (bit % 32)) != 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void Set(int index, int bitNum, bool value)
    {
        var x = index % World.Size;
        var y = index / World.Size;

        Set(x, y, bitNum, value);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void Set(int x, int y, int bitNum, bool value)
    {
        var arrIdx = (x * nBits + bitNum) / 32 + y * nBits * World.RegionCount;

        if (arrIdx < 0 || arrIdx >= data.Length)
        {
            return;
        }

        if (value)
        {
            data[arrIdx] |= 1u << ((x * nBits + bitNum) % 32);
        }
        else
        {
            data[arrIdx] &= ~(1u << ((x * nBits + bitNum) % 32));
        }
    }
}

/*
 * ManagedList is one growing list from which Allocate carves contiguous fixed-size blocks. A
 * ManagedListPointer addresses one such block by start offset and capacity, and counts how many
 * slots Add has filled.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using UnityEngine;

public class ManagedList<T>
{
    private List<T> _lst = new List<T>();

    public void SetIndex(int index, T obj)
    {
        _lst[index] = obj;
    }

    public T GetIndex(int index)
    {
        return _lst[index];
    }

    public ManagedListPointer<T> Allocate(int elements)
    {
        // A new block starts at the current end: allocating 3 then 4 gives blocks at 0..2 and
        // 3..6.
        var ptr = _lst.Count;

        for (int i = 0; i < elements; i++)
        {
            _lst.Add(default(T));
        }

        return new ManagedListPointer<T>(this, ptr, elements, 0);
    }
}

public struct ManagedListPointer<T>
{
    public ManagedListPointer(ManagedList<T> list, int index, int capacity, int count)
    {
        this.list = list;
        this.index = index;
        this.capacity = capacity;
        this.count = count;
    }

    public readonly ManagedList<T> list;

    public readonly int index;
    public readonly int capacity;

    /// <summary>
    /// count lives in the struct value, so each copy of a pointer keeps its own count.
    /// </summary>
    public int count { get; private set; }

    public T this[int index]
    {
        get
        {
            // Indexes are relative to the block and are checked only against capacity, not count.
            if (index >= capacity)
            {
                throw new ArgumentOutOfRangeException("Index " + index + " is out of bounds!");
            }

            return list.GetIndex(this.index + index);
        }
        set
        {
            if (index >= capacity)
            {
                throw new ArgumentOutOfRangeException("Index " + index + " is out of bounds!");
            }

            list.SetIndex(this.index + index, value);
        }
    }

    /// <summary>
    /// A source list longer than capacity makes Add throw after the first capacity items are
    /// written.
    /// </summary>
    public void CopyFrom(List<T> lst)
    {
        Clear();

        for (int i = 0; i < lst.Count; i++)
        {
            Add(lst[i]);
        }
    }

    public void Add(T val)
    {
        if (count >= capacity)
        {
            throw new OutOfMemoryException("Managed list pointer out of memory!");
        }

        this[count] = val;
        count++;
    }

    public void Clear()
    {
        // Resets only count; the old values stay in the list.
        count = 0;
    }
}

// Stand-in for the Unity.Collections package's NativeList: a growable list shared by its copies.
using System;
using System.Collections.Generic;

namespace Unity.Collections {
  public struct NativeList<T> : IDisposable where T : struct {
    private List<T> _items;

    public NativeList(int initialCapacity, Allocator allocator) {
      _items = new List<T>(initialCapacity);
    }

    public bool IsCreated => _items != null;

    public void Add(T value) {
      _items.Add(value);
    }

    /// <summary>The last element moves into the freed slot.</summary>
    public void RemoveAtSwapBack(int index) {
      int last = _items.Count - 1;
      _items[index] = _items[last];
      _items.RemoveAt(last);
    }

    /// <summary>A native array holding the list's elements as they are now.</summary>
    public NativeArray<T> AsArray() {
      return new NativeArray<T>(_items.ToArray(), Allocator.None);
    }

    public void Dispose() {
      _items = null;
    }
  }
}

// Stand-in for the engine's native containers (Unity.Collections of the engine's core module):
// a NativeArray holds a managed array, and its copies share that array as the engine's share memory.
using System;

namespace Unity.Collections {
  public enum Allocator {
    Invalid,
    None,
    Temp,
    TempJob,
    Persistent
  }

  public enum NativeArrayOptions {
    UninitializedMemory,
    ClearMemory
  }

  public struct NativeArray<T> : IDisposable where T : struct {
    private T[] _items;

    public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) {
      _items = new T[length];
    }

    public NativeArray(T[] array, Allocator allocator) {
      _items = (T[])array.Clone();
    }

    /// <summary>The array itself, for the engine's own readers.</summary>
    internal T[] items => _items;

    public int Length => _items.Length;

    public bool IsCreated => _items != null;

    public T this[int index] {
      get => _items[index];
      set => _items[index] = value;
    }

    public void CopyFrom(T[] array) {
      Check(array.Length);
      Array.Copy(array, _items, array.Length);
    }

    public void CopyFrom(NativeArray<T> array) {
      CopyFrom(array._items);
    }

    public void CopyTo(T[] array) {
      Check(array.Length);
      Array.Copy(_items, array, _items.Length);
    }

    public void CopyTo(NativeArray<T> array) {
      CopyTo(array._items);
    }

    public void Dispose() {
      _items = null;
    }

    private void Check(int length) {
      if (length != Length) {
        throw new ArgumentException("source and destination length must be the same");
      }
    }
  }

  /// <summary>Marks a job field that the job only reads.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class ReadOnlyAttribute : Attribute { }

  /// <summary>Marks a job field that the job only writes.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class WriteOnlyAttribute : Attribute { }

  /// <summary>Lets a parallel job write outside its own index.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
}

namespace Unity.Collections.LowLevel.Unsafe {
  /// <summary>Turns off the container's safety checks (there are none here).</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Struct)]
  public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}

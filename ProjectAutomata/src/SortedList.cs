/*
 * List that keeps its items ordered by a comparer, inserting each new item at the position found
 * by binary search. Membership tests and removal use List's linear, equality-based search, not the
 * comparer. The ordering holds only while the comparer's result for stored items does not change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProjectAutomata {
    public class SortedList<T> : ICollection<T>, IReadOnlyList<T> {
        private List<T> _items;
        private IComparer<T> _comparer;

        public T this[int index] => _items[index];
        public int Count => _items.Count;
        public bool IsReadOnly => false;

        public SortedList(IComparer<T> comparer) {
            _items = new List<T>();
            _comparer = comparer;
        }

        /// <summary>
        /// Adapts a Comparison delegate to IComparer so both constructors share one code path.
        /// </summary>
        public SortedList(Comparison<T> comparison) : this(new ComparisonWrapper(comparison)) {
            
        }

        private class ComparisonWrapper : IComparer<T> {
            private Comparison<T> _comparison;

            public ComparisonWrapper(Comparison<T> comparison) {
                _comparison = comparison;
            }
            public int Compare(T x, T y) {
                return _comparison(x, y);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(T item) {
            // BinarySearch returns an equal item's index or the bitwise complement of the insert
            // point. For example, adding 4 to [1,3,5] gives ~2, which becomes 2, yielding
            // [1,3,4,5]. For duplicates, the slot among equal items is not specified.
            int idx = _items.BinarySearch(item, _comparer);
            if (idx < 0) {
                idx = ~idx;
            }

            _items.Insert(idx, item);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(T item) {
            return IndexOf(item) >= 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int IndexOf(T item) {
            // Uses default equality, not the comparer, and scans linearly.
            return _items.IndexOf(item);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Remove(T item) {
            return _items.Remove(item);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveAt(int index) {
            _items.RemoveAt(index);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyTo(T[] array) {
            _items.CopyTo(array);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyTo(T[] array, int arrayIndex) {
            _items.CopyTo(array, arrayIndex);
        }
 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear() {
            _items.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Sort() {
            // Restores order after stored items change in a way that affects the comparer; Add
            // assumes the list is already sorted.
            _items.Sort(_comparer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<T>.Enumerator GetEnumerator() => _items.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Wraps the internal list without copying, so the view sees later additions and removals.
        /// </summary>
        public static implicit operator ReadOnlyList<T>(SortedList<T> list) => new ReadOnlyList<T>(list._items);

    }
}

/*
 * Read-only view over a List that shares the same instance, so later changes to the list show
 * through. A default value or one wrapping null behaves as empty for count, indexer and
 * enumeration, and converts to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata {
    public struct ReadOnlyList<T> : IEnumerable<T> {
        private List<T> _list;
        private static readonly List<T> s_empty = new List<T>();

        public ReadOnlyList(List<T> list) {
            _list = list;
        }

        public bool notNull => _list != null;
        public bool isNull => !notNull;

        public int count => _list?.Count ?? 0;
        public T this[int index] => _list == null? default : _list[index];
        /// <summary>
        /// Unlike the other members, this has no null guard, so it needs a wrapped list.
        /// </summary>
        public bool Contains(T item) => _list.Contains(item);
        /// <summary>
        /// Returns List's struct enumerator, so foreach over this type does not box; a null list
        /// enumerates a shared empty list.
        /// </summary>
        public List<T>.Enumerator GetEnumerator() => (_list ?? s_empty).GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator bool(ReadOnlyList<T> list) => list.notNull;

    }
}

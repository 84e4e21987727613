/*
 * A binary min-heap over values that carry their own priority, heap index and enqueue sequence
 * number. Enqueue and Dequeue restore heap order by sifting. Ties between equal priorities are
 * broken by enqueue order, so equal items leave first in, first out. Because each value records
 * its slot, UpdatePriority can re-sift a changed element without searching. Enqueue, Dequeue and
 * Clear bump a version that the struct enumerator checks. Enumeration walks the array in heap
 * order, not priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class PriorityQueue<TValue, TPriority> : IEnumerable<TValue>, IEnumerable where TValue : IPriorityQueueValue<TPriority>
	{
		public struct Enumerator : IEnumerator<TValue>, IEnumerator, IDisposable
		{
			private readonly PriorityQueue<TValue, TPriority> _priorityQueue;

			private readonly int _version;

			private int _index;

			private TValue _current;

			public TValue Current
			{
				get
				{
					// An index of zero means MoveNext has not run yet, and one past the count
					// means enumeration has ended; Current is invalid in both cases.
					if (_index == 0 || _index > _priorityQueue._count)
					{
						throw new InvalidOperationException();
					}
					return _current;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal Enumerator(PriorityQueue<TValue, TPriority> priorityQueue)
			{
				_priorityQueue = priorityQueue;
				_version = _priorityQueue._version;
				_index = 0;
				_current = default(TValue);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool MoveNext()
			{
				CheckVersionAndThrow();
				if (_index < _priorityQueue._count)
				{
					_current = _priorityQueue._elements[_index++];
					return true;
				}
				// Parks the index one past the count so that Current throws after the end.
				_index = _priorityQueue._count + 1;
				_current = default(TValue);
				return false;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Reset()
			{
				CheckVersionAndThrow();
				_index = 0;
				_current = default(TValue);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Dispose()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private void CheckVersionAndThrow()
			{
				if (_version != _priorityQueue._version)
				{
					throw new InvalidOperationException();
				}
			}
		}

		private const int DefaultCapacity = 4;

		private TValue[] _elements;

		private readonly IComparer<TPriority> _comparer;

		private int _count;

		private int _version;

		private int _numberOfValuesEverEnqueued;

		public int Capacity => _elements.Length;

		public IComparer<TPriority> Comparer => _comparer;

		public int Count => _count;

		public PriorityQueue(int capacity, IComparer<TPriority> comparer)
		{
			if (capacity < 0)
			{
				throw new ArgumentOutOfRangeException("capacity");
			}
			if (comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}
			_comparer = comparer;
			_elements = new TValue[capacity];
		}

		public PriorityQueue(IComparer<TPriority> comparer)
			: this(DefaultCapacity, comparer)
		{
		}

		public PriorityQueue(int capacity)
			: this(capacity, Comparer<TPriority>.Default)
		{
		}

		public PriorityQueue()
			: this(DefaultCapacity, Comparer<TPriority>.Default)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Enqueue(TValue value)
		{
			if (_count == _elements.Length)
			{
				// Doubles the capacity, or starts at 4 when it was zero: 4, then 8, then 16.
				int newSize = ((_count > 0) ? (_count << 1) : DefaultCapacity);
				Array.Resize(ref _elements, newSize);
			}
			int index = _count++;
			// The element gets its slot and sequence number before it is stored, because BubbleUp
			// and the tie-break in ComparePriority read them.
			value.index = index;
			value.enqueueIndex = _numberOfValuesEverEnqueued++;
			_elements[index] = value;
			BubbleUp(ref value);
			_version++;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TValue Peek()
		{
			return _elements[0];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TValue Dequeue()
		{
			if (_count == 0)
			{
				throw new InvalidOperationException();
			}
			TValue result = _elements[0];
			// Moves the last element into the root and sifts it down to restore order.
			TValue value = _elements[--_count];
			value.index = 0;
			_elements[0] = value;
			BubbleDown(ref value);
			_version++;
			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void UpdatePriority(TValue element)
		{
			_elements[element.index] = element;
			// Compares the element with its parent slot. Index 5 gives (5-1)>>1 = 2, and the Max
			// maps the root to itself. An element that ranks before its parent sifts up; otherwise
			// it sifts down.
			TValue right = _elements[Math.Max(element.index - 1, 0) >> 1];
			if (ComparePriority(element, right) < 0)
			{
				BubbleUp(ref element);
			}
			else
			{
				BubbleDown(ref element);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Clear()
		{
			_count = 0;
			// Resetting the sequence counter restarts first-in, first-out tie-breaking; old array
			// entries simply lie beyond the count.
			_numberOfValuesEverEnqueued = 0;
			_version++;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(TValue value)
		{
			EqualityComparer<TValue> @default = EqualityComparer<TValue>.Default;
			for (int i = 0; i < _count; i++)
			{
				if (@default.Equals(value, _elements[i]))
				{
					return true;
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void BubbleUp(ref TValue element)
		{
			int index = element.index;
			while (index != 0)
			{
				// The parent of slot i is (i-1)/2, so slot 6 leads to 2 and then to 0.
				int parent = (index - 1) >> 1;
				if (Compare(index, parent) >= 0)
				{
					break;
				}
				Exchange(index, parent);
				index = parent;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void BubbleDown(ref TValue element)
		{
			int index = element.index;
			while (true)
			{
				int left = (index << 1) + 1;
				if (left >= _count)
				{
					break;
				}
				int right = left + 1;
				// Chooses the left child when the right one is missing or does not rank before it,
				// so ties go left.
				int smaller = ((right >= _count || Compare(right, left) >= 0) ? left : right);
				if (Compare(smaller, index) >= 0)
				{
					break;
				}
				Exchange(index, smaller);
				index = smaller;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void Exchange(int index, int otherIndex)
		{
			TValue value = _elements[index];
			TValue other = _elements[otherIndex];
			// The stored indices are swapped along with the slots, so each element's index always
			// matches its array position.
			value.index = otherIndex;
			other.index = index;
			_elements[index] = other;
			_elements[otherIndex] = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int Compare(TPriority priority, TPriority otherPriority)
		{
			return _comparer.Compare(priority, otherPriority);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int Compare(int index, int otherIndex)
		{
			TValue left = _elements[index];
			TValue right = _elements[otherIndex];
			return ComparePriority(left, right);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int ComparePriority(TValue left, TValue right)
		{
			int comparison = Compare(left.priority, right.priority);
			if (comparison != 0)
			{
				return comparison;
			}
			// Equal priorities fall back to enqueue order, so the element enqueued earlier ranks
			// first.
			return left.enqueueIndex.CompareTo(right.enqueueIndex);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
		{
			return GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

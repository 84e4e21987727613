/*
 * A hash set that can be saved. Every ISet member forwards to a private HashSet, and
 * Serialize/Deserialize add a binary format: an Int32 count followed by the elements. Subclasses
 * supply the per-element encoder and decoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ProjectAutomata;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public abstract class SavegameHashSet<T> : ISavegameSerializable, ISet<T>, ICollection<T>, IEnumerable<T>, IEnumerable
	{
		private HashSet<T> _internalHashSet;

		/// <summary>
		/// Exposes the live inner set rather than a copy.
		/// </summary>
		public HashSet<T> hashSet => _internalHashSet;

		/// <summary>
		/// Copies the collection into a new set, so duplicate items collapse into one. A null
		/// collection makes the HashSet constructor throw.
		/// </summary>
		protected SavegameHashSet(IEnumerable<T> collection)
		{
			_internalHashSet = new HashSet<T>(collection);
		}

		protected SavegameHashSet()
		{
			_internalHashSet = new HashSet<T>();
		}

		public int RemoveWhere(Predicate<T> match)
		{
			return _internalHashSet.RemoveWhere(match);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return _internalHashSet.GetEnumerator();
		}

		public HashSet<T>.Enumerator GetEnumerator()
		{
			return _internalHashSet.GetEnumerator();
		}

		/// <summary>
		/// The explicit ICollection version discards the bool that the public Add below returns.
		/// </summary>
		void ICollection<T>.Add(T item)
		{
			_internalHashSet.Add(item);
		}

		public void Clear()
		{
			_internalHashSet.Clear();
		}

		public bool Contains(T item)
		{
			return _internalHashSet.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_internalHashSet.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			return _internalHashSet.Remove(item);
		}

		public int Count => _internalHashSet.Count;

		public bool IsReadOnly => ((ICollection<T>)_internalHashSet).IsReadOnly;

		public bool Add(T item)
		{
			return _internalHashSet.Add(item);
		}

		public void ExceptWith(IEnumerable<T> other)
		{
			_internalHashSet.ExceptWith(other);
		}

		public void IntersectWith(IEnumerable<T> other)
		{
			_internalHashSet.IntersectWith(other);
		}

		public bool IsProperSubsetOf(IEnumerable<T> other)
		{
			return _internalHashSet.IsProperSubsetOf(other);
		}

		public bool IsProperSupersetOf(IEnumerable<T> other)
		{
			return _internalHashSet.IsProperSupersetOf(other);
		}

		public bool IsSubsetOf(IEnumerable<T> other)
		{
			return _internalHashSet.IsSubsetOf(other);
		}

		public bool IsSupersetOf(IEnumerable<T> other)
		{
			return _internalHashSet.IsSupersetOf(other);
		}

		public bool Overlaps(IEnumerable<T> other)
		{
			return _internalHashSet.Overlaps(other);
		}

		public bool SetEquals(IEnumerable<T> other)
		{
			return _internalHashSet.SetEquals(other);
		}

		public void SymmetricExceptWith(IEnumerable<T> other)
		{
			_internalHashSet.SymmetricExceptWith(other);
		}

		public void UnionWith(IEnumerable<T> other)
		{
			_internalHashSet.UnionWith(other);
		}

		public abstract void SerializeElement(BinaryWriter writer, T element);

		public abstract bool DeserializeElement(BinaryReader reader, out T element);

		/// <summary>
		/// Count is written before the elements, in HashSet enumeration order. The encoder and
		/// decoder must agree on each element's byte layout.
		/// </summary>
		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(_internalHashSet.Count);
			foreach(T item in _internalHashSet)
			{
				SerializeElement(writer, item);
			}
		}

		/// <summary>
		/// Exactly count elements are read. A false return drops that element but still uses up one
		/// iteration, so the decoder must still move the reader past it. The set is not cleared
		/// first, and unlike the dictionary version, a duplicate element is silently ignored rather
		/// than throwing.
		/// </summary>
		public virtual void Deserialize(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for(int i = 0; i < count; i++)
			{
				if(DeserializeElement(reader, out var element))
				{
					_internalHashSet.Add(element);
				}
			}
		}
	}
}

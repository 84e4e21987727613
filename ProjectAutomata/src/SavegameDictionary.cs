/*
 * A dictionary that can be saved. Every IDictionary member forwards to a private Dictionary, and
 * Serialize/Deserialize add a binary format: an Int32 count followed by the entries. Subclasses
 * decide how a single key-value pair is written and read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ProjectAutomata;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public abstract class SavegameDictionary<K, V> : IDictionary<K, V>, ICollection<KeyValuePair<K, V>>, IEnumerable<KeyValuePair<K, V>>, IEnumerable, ISavegameSerializable
	{
		private Dictionary<K, V> _internalDictionary;

		/// <summary>
		/// Returns the live inner dictionary rather than a copy, so changes made through it are
		/// what Serialize writes.
		/// </summary>
		public Dictionary<K, V> dictionary => _internalDictionary;

		protected SavegameDictionary()
		{
			_internalDictionary = new Dictionary<K, V>();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<KeyValuePair<K, V>> IEnumerable<KeyValuePair<K, V>>.GetEnumerator()
		{
			return _internalDictionary.GetEnumerator();
		}

		/// <summary>
		/// Returning the struct enumerator lets foreach on the concrete type avoid boxing. The
		/// interface versions return the same enumerator boxed.
		/// </summary>
		public Dictionary<K, V>.Enumerator GetEnumerator()
		{
			return _internalDictionary.GetEnumerator();
		}

		public void Add(KeyValuePair<K, V> item)
		{
			((ICollection<KeyValuePair<K, V>>)_internalDictionary).Add(item);
		}

		public void Clear()
		{
			_internalDictionary.Clear();
		}

		public bool Contains(KeyValuePair<K, V> item)
		{
			return ((ICollection<KeyValuePair<K, V>>)_internalDictionary).Contains(item);
		}

		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<K, V>>)_internalDictionary).CopyTo(array, arrayIndex);
		}

		public bool Remove(KeyValuePair<K, V> item)
		{
			return ((ICollection<KeyValuePair<K, V>>)_internalDictionary).Remove(item);
		}

		public int Count => _internalDictionary.Count;

		public bool IsReadOnly => ((ICollection<KeyValuePair<K, V>>)_internalDictionary).IsReadOnly;

		public void Add(K key, V value)
		{
			_internalDictionary.Add(key, value);
		}

		public bool ContainsKey(K key)
		{
			return _internalDictionary.ContainsKey(key);
		}

		public bool Remove(K key)
		{
			return _internalDictionary.Remove(key);
		}

		public bool TryGetValue(K key, out V value)
		{
			return _internalDictionary.TryGetValue(key, out value);
		}

		public V this[K key]
		{
			get => _internalDictionary[key];
			set => _internalDictionary[key] = value;
		}

		public ICollection<K> Keys => _internalDictionary.Keys;

		public ICollection<V> Values => _internalDictionary.Values;

		protected abstract void SerializeKeyValue(BinaryWriter writer, KeyValuePair<K, V> kvp);

		protected abstract bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<K, V> kvp);

		/// <summary>
		/// Count is written first, and then exactly one entry per pair in enumeration order.
		/// SerializeKeyValue must write what DeserializeKeyValue later reads back.
		/// </summary>
		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(_internalDictionary.Count);
			foreach(KeyValuePair<K, V> kvp in _internalDictionary)
			{
				SerializeKeyValue(writer, kvp);
			}
		}

		/// <summary>
		/// The reader runs exactly count iterations. When the decoder returns false the entry is
		/// skipped but the loop still moves on; with a count of 3 and a false second entry, 2
		/// entries are added. The decoder must still advance the reader past a skipped entry. The
		/// dictionary is not cleared first, and Add throws on a key that is already present.
		/// </summary>
		public virtual void Deserialize(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for(int i = 0; i < count; i++)
			{
				if(DeserializeKeyValue(reader, out var kvp))
				{
					_internalDictionary.Add(kvp.Key, kvp.Value);
				}
			}
		}
	}
}

/*
 * Accumulates additive float deltas per key in two tables: a global one, and one keyed by object
 * and region. AddModifier and RemoveModifier update a running sum. The indexer reads the global
 * sum, plus that region's sum when a region is given. GetLogEntries walks both tables for display.
 * A key that was never added reads as 0, so an empty table means no change.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// A generic stat modifier containing global and regional multipliers to some object
	/// </summary>
	/// <typeparam name="T">The Type of the object to modify (For example a ProductDefinition or Recipe)</typeparam>
	public class ActorModifier<T>
	{
		/// <summary>
		/// Example: a global 0.1 and a regional -0.3 read as -0.2, while region null reads only
		/// 0.1. No clamping happens here; callers apply any bounds.
		/// </summary>
		public float this[T obj, Region region = null]
		{
			get
			{
				float modifier;
				float regionalModifier = 0f;
				
				_globalModifiers.TryGetValue(obj, out modifier);

				if(region != null)
				{
					_regionModifiers.TryGetValue(new RegionModifierKey<T>(obj, region), out regionalModifier);
				}
				
				return modifier + regionalModifier;
			}
		}

		/// <summary>
		/// Starting capacity for both dictionaries, so they hold up to 1024 entries before they
		/// need to grow.
		/// </summary>
		private const int INTERNAL_CAPACITY = 1024;
		
		private readonly IDictionary<T, float> _globalModifiers
			= new Dictionary<T, float>(INTERNAL_CAPACITY);

		private readonly IDictionary<RegionModifierKey<T>, float> _regionModifiers
			= new Dictionary<RegionModifierKey<T>, float>(
				INTERNAL_CAPACITY,
				new RegionModifierKeyEqualityComparer());

		/// <summary>
		/// This is a read-modify-write where a missing key starts from 0, so two calls with 0.1
		/// leave 0.2. An entry stays in its table even after its sum returns to zero.
		/// </summary>
		public void AddModifier(float value, T obj, Region region = null)
		{
			float modifier;
			
			if(region == null)
			{
				_globalModifiers.TryGetValue(obj, out modifier);

				_globalModifiers[obj] = modifier + value;
			}
			else
			{
				var key = new RegionModifierKey<T>(obj, region);

				_regionModifiers.TryGetValue(key, out modifier);
				
				_regionModifiers[key] = modifier + value;
			}
		}

		/// <summary>
		/// Undoes an earlier AddModifier with the same value, object and region by adding the
		/// negated value to the same entry.
		/// </summary>
		public void RemoveModifier(float value, T obj, Region region = null)
		{
			AddModifier(-1f * value, obj, region);
		}

		/// <summary>
		/// Lazy: global entries are yielded first, then regional ones, and each carries the raw
		/// summed delta rather than a multiplier.
		/// </summary>
		public IEnumerable<LogEntry> GetLogEntries()
		{
			foreach(var kvp in _globalModifiers)
			{
				yield return new LogEntry
				{
					obj = kvp.Key,
					modifier = kvp.Value
				};
			}

			foreach(var kvp in _regionModifiers)
			{
				yield return new LogEntry
				{
					obj = kvp.Key.obj,
					modifier = kvp.Value,
					region = kvp.Key.region
				};
			}
		}

		public struct LogEntry
		{
			public T obj;
			public float modifier;
			public Region region;
		}

		internal readonly struct RegionModifierKey<T1>
		{
			public readonly T1 obj;
			public readonly Region region;

			public RegionModifierKey(T1 obj, Region region)
			{
				this.obj = obj;
				this.region = region;
			}
		}

		private class RegionModifierKeyEqualityComparer : IEqualityComparer<RegionModifierKey<T>>
		{
			public bool Equals(RegionModifierKey<T> x, RegionModifierKey<T> y)
			{
				return GetHashCode(x) == GetHashCode(y);
			}

			public int GetHashCode(RegionModifierKey<T> obj)
			{
				return obj.region.id.GetHashCode() ^ obj.obj.GetHashCode();
			}
		}
	}
}

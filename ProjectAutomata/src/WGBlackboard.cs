/*
 * Holds named values of any type shared between operations, plus one CachedMapImporter that
 * Dispose releases.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class WGBlackboard: IDisposable
	{
	    public object this[string valueId]
		{
			// A missing key throws KeyNotFoundException, so use TryGetValue to probe.
			get { return _values[valueId]; }
			set { _values[valueId] = value; }
		}

	    public CachedMapImporter textureMapImporter 
		{
	        get { return _textureMapImporter; }
	    }

		readonly CachedMapImporter _textureMapImporter = new CachedMapImporter();
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Dispose() 
		{
		    _textureMapImporter?.Dispose();
		}

		public T GetValue<T>(string valueId) 
		{
			return (T) this[valueId];
		}

		public bool TryGetValue(string valueId, out object value) 
		{
			return _values.TryGetValue(valueId, out value);
		}
		
		public bool TryGetValue<T>(string valueId, out T value) 
		{
			value = default(T);
			
			if (TryGetValue(valueId, out var tmp)) 
			{
				// If the stored value has another type, the cast throws instead of returning
				// false.
				value = (T) tmp;
				return true;
			}
			
			return false;
		}

		public void Clear() 
		{
			// Only the values are removed; the importer stays alive until Dispose.
			_values.Clear();
		}

	}
}

/*
 * Maps source assets to replacement assets for a theme. The serialized pairs are copied into a
 * dictionary in OnGameDataLoaded, which has to run before any lookup. A source listed twice makes
 * the dictionary Add throw. Lookups fall back to the source itself when there is no entry, but the
 * variants differ on entries whose replacement is null or destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/Theme Asset Overrides")]
	public class ThemeAssetOverrides : ScriptableObject, IGameDataLoadedListener {
		public void OnGameDataLoaded() {
			if (_replacementsLookup == null) {
				_replacementsLookup = new Dictionary<Object, Object>();
			}
			
			_replacementsLookup.Clear();
			foreach (var pair in _replacements) {
				_replacementsLookup.Add(pair.source, pair.replacement);
			}
		}
		
		public T GetReplacement<T>(T source) where T : Object {
			if (source == null) {
				return default;
			}
			
			if (_replacementsLookup.TryGetValue(source, out var replacement)) {
				// An entry whose replacement is null or destroyed yields the source.
				if (!(T)replacement) {
					return source;
				}
				return (T)replacement;
			}

			return source;
		}

		public Object GetReplacement(Object source) {
			if (source == null) {
				return null;
			}
			// Unlike the generic version, an entry whose replacement is null or destroyed is
			// returned as it is.
			if(!_replacementsLookup.TryGetValue(source, out var replacement)) {
				return source;
			}

			return replacement;
		}
		
		public bool TryGetReplacement(Object source, out Object replacement) {
			if (source == null) {
				replacement = null;
				return false;
			}

			// The out value falls back to the source when there is no entry or no live
			// replacement. True only for an entry with a live replacement.
			var result = _replacementsLookup.TryGetValue(source, out replacement);
			if(!replacement) {
				replacement = source;
			}

			return result && replacement;
		}
		
		public bool TryGetReplacement<T>(T source, out T replacement) where T : Object {
			if (source == null) {
				replacement = default;
				return false;
			}

			var result = _replacementsLookup.TryGetValue(source, out var value);
			// On a hit the stored value is passed out as it is, even when null. True only when the
			// entry exists and its value is alive.
			if (result) {
				replacement = (T)value;
			}else {
				replacement = source;
			}

			return result && value;
		}

		[Serializable]
		public class Entry {
			public Object source;
			public Object replacement;
		}

		[SerializeField]
		private List<Entry> _replacements;

		private Dictionary<Object, Object> _replacementsLookup;
	}
}

/*
 * Holds the world and difficulty settings and the chosen new-game options, all saved with the
 * game, and answers lookups for them. Difficulty lookups prefer an actor's own override over the
 * shared settings. Option lookups go through a dictionary built on the first call from the saved
 * id and index pairs, resolving each id to its option asset in the game database.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	[SavegameManagerObject(queue = int.MinValue)]
	public class GameParametersManager : ManagerBehaviour<GameParametersManager> {
		[SavegameSerialized]
		public WorldParameters world;
		[SavegameSerialized]
		public DifficultyParameters difficulty;
		[SavegameSerialized]
		public List<KeyValuePair<string, int>> optionSelections;

		private Dictionary<string, KeyValuePair<NewGameOptionIndexable, int>> _optionSelectionDictionary;

		/// <summary>
		/// Returns the stored object itself rather than a copy, so changes made by a caller affect
		/// every later reader.
		/// </summary>
		public DifficultyParameters GetDifficultyParameters(IActor actor = null) {
			DifficultyParameters overrides;
			if (actor != null && actor.TryGetDifficultyParametersOverride(out overrides)) {
				return overrides;
			}
			return difficulty;
		}

		/// <summary>
		/// Returns default(T) when no selections exist, the id is unknown, or the option cannot
		/// produce T; only the last case logs an error.
		/// </summary>
		public T GetParameterValue<T>(string id) {
			if (optionSelections == null) {
				return default(T);
			}
			// The cache is built once, so changes to optionSelections after the first lookup are
			// not seen.
			if (_optionSelectionDictionary == null) {
				CacheOptionSelections();
			}
			KeyValuePair<NewGameOptionIndexable, int> kv;
			if (_optionSelectionDictionary.TryGetValue(id, out kv)) {
				if (kv.Key is INewGameOptionIndexable<T> optionValues) {
					// The stored int is the selected index, which the option turns into a value of
					// type T.
					return optionValues.GetValue(kv.Value);
				}
				var typeName = kv.Key.GetType().FullName;
				Debug.LogError($"Option '{id}' is of type: '{typeName}' and cannot get value of type: '{typeof(T).FullName}'");
			}
			return default(T);
		}

		private void CacheOptionSelections() {
			_optionSelectionDictionary = new Dictionary<string, KeyValuePair<NewGameOptionIndexable, int>>();
			foreach (var optionSelection in optionSelections) {
				var option = GameData.instance.GetAsset<NewGameOptionIndexable>(optionSelection.Key);
				if (option != null) {
					// Dictionary.Add throws on an id repeated in optionSelections.
					_optionSelectionDictionary.Add(optionSelection.Key, new KeyValuePair<NewGameOptionIndexable, int>(option, optionSelection.Value));
				} else {
					// Unresolved ids are left out of the cache, so later lookups for them quietly
					// return default(T).
					Debug.Log($"Could not find option with id: '{optionSelection.Key}' in game database.");
				}
			}
		}
	}
}

/*
 * Keeps a serialized list of entries, each pairing a target object with a key, and uses it both to
 * localize and to export. The "Initialize Table" context menu rebuilds the list from the
 * subclass's targets. A non-GameObject target is handed straight to its localizer. A GameObject is
 * skipped if it carries NonLocalized; otherwise every MonoBehaviour's localizer adds entries whose
 * keys are made unique against one shared set, and its children are visited next. After the
 * rebuild, keys from the previous list are restored by matching targets, and LocalizationKey
 * components then override them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class HardcodedLocalizationTable : LocalizationTable {
	[SerializeField]
	private List<LocalizationTableEntry> _table;

	protected abstract IEnumerable<Object> GetLocalizationTargets();

	protected override void DoLocalize() {
		foreach (LocalizationTableEntry entry in _table) {
			// Entries whose target was destroyed or never assigned fail Unity's implicit bool
			// check and are skipped.
			if (entry.target) {
				ILocalizer localizer = GetLocalizerFor(entry.target);
				localizer?.Localize(entry.target, entry.key);	
			}
		}
	}

	protected override IEnumerable<LocalizationTableEntry> GetExportedEntries() {
		return _table;
	}

	[ContextMenu("Initialize Table")]
	public void InitializeTable() {
		// Localizers must be registered before any GetLocalizerFor lookup below.
		InitializeLocalizers();

		if (_table == null) {
			_table = new List<LocalizationTableEntry>();
		}
		// The snapshot is taken before Clear so that earlier keys, possibly hand-edited, can be
		// copied back onto the matching new entries.
		var oldTable = new List<LocalizationTableEntry>(_table);
		_table.Clear();
		// The pooled set collects every key added during this rebuild and goes back to the pool
		// once all targets are walked.
		var uniqueKeySet = HashSetPool<string>.Get();
		foreach (var target in GetLocalizationTargets()) {
			InitializeTable(target, uniqueKeySet);
		}
		HashSetPool<string>.Return(uniqueKeySet);

		// Just in case we have an "oldTable" that somehow gets localized twice (which shouldn't happen)
		// Try to find the first instance of the old file with the same localization target.
		foreach (LocalizationTableEntry newEntry in _table) {
			// If several old entries share a target, the first one supplies the key.
			LocalizationTableEntry oldEntry =
					oldTable.FirstOrDefault(x => x.target == newEntry.target);
			if (oldEntry != null) {
				newEntry.key = oldEntry.key;
			}
		}

		// LocalizationKey components override both generated and restored keys.
		ForceHardcodedKeys();
	}
	
	private void ForceHardcodedKeys() {
		foreach (LocalizationTableEntry entry in _table) {
			Component entryComponent = entry.target as Component;
			if (entryComponent) {
				var localizationKeys = ListPool<LocalizationKey>.Get();
				entryComponent.GetComponents(localizationKeys);
				foreach (LocalizationKey localizationKey in localizationKeys) {
					// Only keys aimed at this exact target apply. If several do, the last
					// component's key wins.
					if (localizationKey.target == entry.target) {
						entry.key = localizationKey.key;
					}
				}
				ListPool<LocalizationKey>.Return(localizationKeys);
			}
		}	
	}

	protected virtual bool ShouldLocalizeGameObject(GameObject go) {
		return !go.GetComponent<NonLocalized>();	
	}

	private void InitializeTable(Object target, HashSet<string> uniqueKeySet) {
		var go = target as GameObject;
		if (go == null) {
			// Keys on this path are not passed through MakeKeyUnique, but they are added to the
			// set so later GameObject keys steer clear of them.
			var entries = new List<LocalizationTableEntry>();
			GetLocalizerFor(target)?.InitializeTable(target, entries);
			foreach (var entry in entries) {
				_table.Add(entry);
				uniqueKeySet.Add(entry.key);
			}

			return;
		}

		if (!ShouldLocalizeGameObject(go)) {
			return;
		}

		var scripts = go.GetComponents<MonoBehaviour>();
		foreach (var script in scripts) {
			if (!script) {
				Debug.LogErrorFormat("Null script on {0}.", target.name);
				continue;
			}
			
			var localizer = GetLocalizerFor(script);
			if (localizer != null) {
				var localizationTable = ListPool<LocalizationTableEntry>.Get();
				localizer.InitializeTable(script, localizationTable);
				foreach (LocalizationTableEntry localizationTableEntry in localizationTable) {
					// Each script's keys are checked against everything added so far in the walk,
					// which runs depth-first in component order.
					localizationTableEntry.key = LocalizationUtility.MakeKeyUnique(localizationTableEntry.key, uniqueKeySet);
					_table.Add(localizationTableEntry);
					uniqueKeySet.Add(localizationTableEntry.key);
				}
				ListPool<LocalizationTableEntry>.Return(localizationTable);
			}
		}

		foreach (Transform child in go.transform) {
			InitializeTable(child.gameObject, uniqueKeySet);
		}
	}

	[ContextMenu("Initialize Table and Export")]
	private void InitializeTableAndExport() {
		InitializeTable();
		Export();
	}
    }
}

/*
 * Maps localization keys to maximum lengths using wildcard patterns, and is read by I18n's length
 * debugging. GetLength tries entries in list order and returns the first match's length. Entries
 * with an empty pattern or a non-positive length are skipped, and 0 means no match, including for
 * an empty key. A context menu merges all tables on this GameObject into one new component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class LocalizationLengthPatternTable : MonoBehaviour {
	    [SerializeField] 
	    private List<LocalizationLengthPatternTableEntry> _entries;

	    public List<LocalizationLengthPatternTableEntry> entries => _entries;

	    public bool TryGetLength(string key, out int length) {
		    length = GetLength(key);
		    return length > 0;
	    }

	    public int GetLength(string key) {
		    if (string.IsNullOrEmpty(key)) {
			    return 0;
		    }
		    
		    foreach (var entry in _entries) {
			    if (string.IsNullOrEmpty(entry.pattern) || entry.length <= 0) {
				    continue;
			    }
			    // Make the pattern a regular expression.
			    var regex = $"^{System.Text.RegularExpressions.Regex.Escape(entry.pattern.Trim()).Replace("\\*", ".*")}$";
			    if (System.Text.RegularExpressions.Regex.IsMatch(key, regex)) {
				    return entry.length;
			    }
		    }

		    return 0;
	    }

	    [ContextMenu("Merge All Tables On This GameObject")]
	    private void MergeAllTablesOnThisGameObject() {
		    // The tables are fetched before AddComponent, so the new table is not in the array and
		    // is not destroyed. Entry objects are moved by reference, not copied.
		    var tables = gameObject.GetComponents<LocalizationLengthPatternTable>();
		    var lengthPatternTable = gameObject.AddComponent<LocalizationLengthPatternTable>();
		    lengthPatternTable._entries = new List<LocalizationLengthPatternTableEntry>();
		    foreach (var table in tables) {
			    foreach (var entry in table.entries) {
				    lengthPatternTable.entries.Add(entry);
			    }
			    
			    DestroyImmediate(table);
		    }
	    }
    }
}

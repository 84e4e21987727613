/*
 * Serializable pattern/length pair used by the length table. The parameterless constructor gives
 * "*" with 100, which matches any non-empty key. The copy constructor copies both fields into a
 * new entry.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
    [Serializable]
    public class LocalizationLengthPatternTableEntry {
        [SerializeField]
        private string _pattern;
        [SerializeField]
        private int _length;

        public string pattern {
            get => _pattern;
            set => _pattern = value;
        }

        public int length {
            get => _length;
            set => _length = value;
        }
        
        public LocalizationLengthPatternTableEntry(string pattern, int length) {
	        _pattern = pattern;
	        _length = length;
        }

        public LocalizationLengthPatternTableEntry() : this("*", 100) {
        }

        public LocalizationLengthPatternTableEntry(LocalizationLengthPatternTableEntry entry) : this(entry._pattern, entry._length) {
        }
    }
}

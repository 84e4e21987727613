/*
 * Asset holding key/text pairs for one Language. I18n merges every asset of a language in
 * ascending priority, so for duplicate keys the asset with the higher priority wins.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(fileName = "LanguageData", menuName = "Rise of Industry/I18n/Language Data")]
    public class LanguageData : ScriptableObject {
	    [Serializable]
	    public struct LanguageKey {
		    public string key;

		    [TextArea]
		    public string value;

		    public LanguageKey(string key, string value) {
			    this.key = key;
			    this.value = value;
		    }
	    }
	    public int priority;
	    public Language language;
	    public LanguageKey[] keys;

	    [ContextMenu("Export")]
	    private void Export() {
	    }
    }
}

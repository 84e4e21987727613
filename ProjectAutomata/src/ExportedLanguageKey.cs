/*
 * Plain record for one exported localization entry, holding a key, text, group and length.
 * ToLanguageKey keeps only the key and text.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ExportedLanguageKey
	{
		public string key;
		public string value;
		public string keyGroup;
		public int length;

		public ExportedLanguageKey() {}

		public ExportedLanguageKey(string key, string value, string keyGroup, int length)
		{
			this.key = key;
			this.value = value;
			this.keyGroup = keyGroup;
			this.length = length;
		}

		public LanguageData.LanguageKey ToLanguageKey()
		{
			return new LanguageData.LanguageKey(key, value);
		}
	}
}

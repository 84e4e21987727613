/*
 * Localization handler: tells whether it supports an object, applies a key to a target, fills its
 * table entries, and exports language keys.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ILocalizer
	{
		bool CanLocalize(object obj);

		void Localize(object target, string key);

		void InitializeTable(object target, ICollection<LocalizationTableEntry> table);

		void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported);
	}
}

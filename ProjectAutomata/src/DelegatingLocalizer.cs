/*
 * Hands localization of a MonoBehaviour over to the HardcodedLocalizationTable on the same
 * GameObject. Localize runs that table's own Localize, and Export initializes the table and
 * gathers its exported keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class DelegatingLocalizer : ILocalizer
    {
        public bool CanLocalize(object obj)
        {
            var comp = obj as MonoBehaviour;
            if (comp == null) { return false; }

            // The implicit bool conversion also rejects destroyed objects, and any
            // LocalizationTable component on the GameObject is accepted.
            return comp && comp.GetComponent<LocalizationTable>();
        }

        public void Localize(object target, string key)
        {
            GetLocalizationTable(target).Localize();
        }

        public void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            // The key is the object's name plus ".localizationtable", for example
            // "HUD.localizationtable".
            string keyName = ((MonoBehaviour)target).name + ".localizationtable";
            table.Add(new LocalizationTableEntry(keyName, (MonoBehaviour)target));
        }

        public void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var table = GetLocalizationTable(target);
            // InitializeTable runs on the delegate table before its keys are read. The key
            // parameter of Localize and the tableKey of Export are not used.
            table.InitializeTable();
            var keys = table.GetExportedKeys();
            foreach(var key in keys) { exported.Add(key.ToLanguageKey()); }
        }

        HardcodedLocalizationTable GetLocalizationTable(object obj)
        {
            return ((MonoBehaviour)obj).GetComponent<HardcodedLocalizationTable>();
        }
    }
}

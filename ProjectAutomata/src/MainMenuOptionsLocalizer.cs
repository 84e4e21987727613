/*
 * Localizes each public instance OptionUIConfig field of a GameOptionsUIConfig: its name, its
 * description and every entry of its values array. Keys are built from the config type, the field
 * name and a zero-based value index.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ProjectAutomata
{
    public class MainMenuOptionsLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // An exact type match, so subclasses are not accepted.
            return obj.GetType() == typeof(GameOptionsUIConfig);
        }

        public override void Localize(object target, string key)
        {
            var fields = typeof(GameOptionsUIConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                if (fi.FieldType != typeof(GameOptionsUIConfig.OptionUIConfig)) { continue; }

                var dialogConfig = (GameOptionsUIConfig.OptionUIConfig)fi.GetValue(target);
                string prefix = GetKeyPrefix(fi);
                dialogConfig.name = I18n.Get(prefix + ".name", dialogConfig.name);
                dialogConfig.description = I18n.Get(prefix + ".description", dialogConfig.description);
                // Values are keyed by position, so reordering the array changes which translation
                // lands on each entry.
                for (int i = 0; i < dialogConfig.values.Length; i++)
                {
                    dialogConfig.values[i] = I18n.Get(prefix + ".value" + i, dialogConfig.values[i]);
                }
            }
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            // Keyed by the lowercased type name; the per-field keys come from GetKeyPrefix.
            table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (GameOptionsUIConfig)target));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var fields = typeof(GameOptionsUIConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                if (fi.FieldType != typeof(GameOptionsUIConfig.OptionUIConfig)) { continue; }

                var dialogConfig = (GameOptionsUIConfig.OptionUIConfig)fi.GetValue(target);
                string prefix = GetKeyPrefix(fi);
                exported.Add(new LanguageData.LanguageKey(prefix + ".name", LocalizationUtility.CleanUpText(dialogConfig.name)));
                exported.Add(new LanguageData.LanguageKey(prefix + ".description", LocalizationUtility.CleanUpText(dialogConfig.description)));
                // Uses the same keys as Localize, with cleaned text, so exported and looked-up
                // keys match.
                for (int i = 0; i < dialogConfig.values.Length; i++)
                {
                    exported.Add(new LanguageData.LanguageKey(prefix + ".value" + i, LocalizationUtility.CleanUpText(dialogConfig.values[i])));
                }
            }
        }

        string GetKeyPrefix(FieldInfo field)
        {
            // Field Volume yields "gameoptionsuiconfig.volume", and its first value is keyed
            // "gameoptionsuiconfig.volume.value0".
            return typeof(GameOptionsUIConfig).Name.ToLower() + "." + field.Name.ToLower();
        }
    }
}

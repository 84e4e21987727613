/*
 * Base for option-screen localizers; subclasses choose the ConfigurableOptionsUI type through
 * CanLocalize. This class translates the display name, description and value names of each
 * NewGameOptionIndexable option. Keys combine the UI's options type and the option's id, and
 * options of any other kind are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class NewGameOptionsLocalizer : Localizer
    {
        public override void Localize(object target, string key)
        {
            var model = (ConfigurableOptionsUI)target;
            var options = model.GetOptions()
                          .OfType<NewGameOptionIndexable>();
            foreach (var option in options)
            {
                option.displayName = I18n.Get(GetKeyForOption(GetKeyPrefix(model), option, "name"), option.displayName);
                option.description = I18n.Get(GetKeyForOption(GetKeyPrefix(model), option, "description"), option.description);
                for (int i = 0; i < option.valueNames.Length; i++)
                {
                    // Value names are keyed by zero-based index, such as "value0" and "value1".
                    option.valueNames[i] = I18n.Get(GetKeyForOption(GetKeyPrefix(model), option, "value" + i), option.valueNames[i]);
                }
            }
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            // Keyed by the lowercased type name; per-option keys come from GetKeyForOption.
            table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (ConfigurableOptionsUI)target));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var model = (ConfigurableOptionsUI)target;
            var options = model.GetOptions()
                          .OfType<NewGameOptionIndexable>();
            foreach (var option in options)
            {
                // Export uses the same keys as Localize, with cleaned text.
                exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(model), option, "name"), LocalizationUtility.CleanUpText(option.displayName)));
                exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(model), option, "description"), LocalizationUtility.CleanUpText(option.description)));
                for (int i = 0; i < option.valueNames.Length; i++)
                {
                    exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(model), option, "value" + i), LocalizationUtility.CleanUpText(option.valueNames[i])));
                }
            }
        }

        string GetKeyPrefix(ConfigurableOptionsUI ui)
        {
            return ui.optionsType + ".options";
        }

        string GetKeyForOption(string prefix, NewGameOptionIndexable option, string fieldName)
        {
            // The whole key is lowercased, so optionsType World, id Seed and field "name" give
            // "world.options.seed.name".
            return (prefix + "." + option.id + "." + fieldName).ToLower();
        }
    }
}

/*
 * Localizes the uiLocalizedText of a WorldEventManagerViewModel: building tag names, product tag
 * names and every public string field, each under a key that starts with worldeventeffectui.
 * Localize and Export build their keys the same way, and InitializeTable registers one entry under
 * the bare prefix.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ProjectAutomata
{
public class WorldEventManagerViewModelLocalizer : Localizer
{
    private const string KEY_PREFIX = "worldeventeffectui";
    private const string BUILDING_TAG_MAPPING_KEY = "buildingtag";
    private const string PRODUCT_TAG_MAPPING_KEY = "producttag";

    public override bool CanLocalize(object obj)
    {
        return obj is WorldEventManagerViewModel;
    }

    public override void Localize(object target, string key)
    {
        var localizedText = ((WorldEventManagerViewModel)target).uiLocalizedText;
        TagNamesMap tagNames = localizedText.tagNames;

        for (int i = 0; i < tagNames.buildings.Length; i++)
        {
            var mapping = tagNames.buildings[i];
            // Tag keys are 1-based, so buildings[0] uses worldeventeffectui.buildingtag1.
            mapping.name = I18n.Get(GetFullKey($"{BUILDING_TAG_MAPPING_KEY}{i + 1}"), mapping.name);
        }

        for (int i = 0; i < tagNames.products.Length; i++)
        {
            var mapping = tagNames.products[i];
            mapping.name = I18n.Get(GetFullKey($"{PRODUCT_TAG_MAPPING_KEY}{i + 1}"), mapping.name);
        }

        // Reflection picks up only public fields declared as string; fields of other types, string
        // arrays included, are skipped.
        foreach (FieldInfo field in localizedText.GetType().GetFields())
        {
            if (field.FieldType != typeof(string))
                continue;

            var value = (string)field.GetValue(localizedText);
            field.SetValue(localizedText, I18n.Get(GetFullKey(field.Name), value));
        }
    }

    public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
    {
        table.Add(new LocalizationTableEntry(KEY_PREFIX, (WorldEventManagerViewModel)target, null));
    }

    public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
    {
        var localizedText = ((WorldEventManagerViewModel)target).uiLocalizedText;
        TagNamesMap tagNames = localizedText.tagNames;

        for (int i = 0; i < tagNames.buildings.Length; i++)
        {
            var mapping = tagNames.buildings[i];
            exported.Add(new LanguageData.LanguageKey(GetFullKey($"{BUILDING_TAG_MAPPING_KEY}{i + 1}"), mapping.name));
        }

        for (int i = 0; i < tagNames.products.Length; i++)
        {
            var mapping = tagNames.products[i];
            exported.Add(new LanguageData.LanguageKey(GetFullKey($"{PRODUCT_TAG_MAPPING_KEY}{i + 1}"), mapping.name));
        }

        foreach (FieldInfo field in localizedText.GetType().GetFields())
        {
            if (field.FieldType != typeof(string))
                continue;

            var value = (string)field.GetValue(localizedText);
            exported.Add(new LanguageData.LanguageKey(GetFullKey(field.Name), value));
        }
    }

    private string GetFullKey(string key)
    {
        // Trimmed and lowercased, so a field eventTitle maps to worldeventeffectui.eventtitle, and
        // field names that differ only in case would share one key.
        return (KEY_PREFIX + "." + key).Trim().ToLower();
    }
}
}

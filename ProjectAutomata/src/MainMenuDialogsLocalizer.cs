/*
 * Localizes every public instance DialogConfig field of a MainMenuDialogConfig. Each field's
 * title, body and two option texts are translated under keys built from the config type and field
 * name.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ProjectAutomata
{
    public class MainMenuDialogsLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // An exact type match, so subclasses of MainMenuDialogConfig are not accepted.
            return obj.GetType() == typeof(MainMenuDialogConfig);
        }

        public override void Localize(object target, string key)
        {
            var fields = typeof(MainMenuDialogConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                // Only DialogConfig fields get keys; fields of any other type are skipped.
                if (fi.FieldType != typeof(MainMenuDialogConfig.DialogConfig)) { continue; }

                var dialogConfig = (MainMenuDialogConfig.DialogConfig)fi.GetValue(target);
                string prefix = GetKeyPrefix(fi);
                dialogConfig.title = I18n.Get(prefix + ".title", dialogConfig.title);
                dialogConfig.body = I18n.Get(prefix + ".body", dialogConfig.body);
                dialogConfig.option1 = I18n.Get(prefix + ".option1", dialogConfig.option1);
                dialogConfig.option2 = I18n.Get(prefix + ".option2", dialogConfig.option2);
            }
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            // Keyed by the lowercased type name "mainmenudialogconfig"; Localize and Export build
            // their own per-field keys.
            table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (MainMenuDialogConfig)target));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var fields = typeof(MainMenuDialogConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                if (fi.FieldType != typeof(MainMenuDialogConfig.DialogConfig)) { continue; }

                var dialogConfig = (MainMenuDialogConfig.DialogConfig)fi.GetValue(target);
                string prefix = GetKeyPrefix(fi);
                // All four keys are exported even when a text is empty, and GetExportedKeys drops
                // the empty values.
                exported.Add(new LanguageData.LanguageKey(prefix + ".title", LocalizationUtility.CleanUpText(dialogConfig.title)));
                exported.Add(new LanguageData.LanguageKey(prefix + ".body", LocalizationUtility.CleanUpText(dialogConfig.body)));
                exported.Add(new LanguageData.LanguageKey(prefix + ".option1", LocalizationUtility.CleanUpText(dialogConfig.option1)));
                exported.Add(new LanguageData.LanguageKey(prefix + ".option2", LocalizationUtility.CleanUpText(dialogConfig.option2)));
            }
        }

        string GetKeyPrefix(FieldInfo field)
        {
            // Both parts are lowercased, so field QuitDialog yields
            // "mainmenudialogconfig.quitdialog", followed by ".title", ".body", ".option1" or
            // ".option2".
            return typeof(MainMenuDialogConfig).Name.ToLower() + "." + field.Name.ToLower();
        }
    }
}

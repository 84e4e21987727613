/*
 * Localizer for TextMeshProUGUI text. It registers a key built from the object's hierarchy,
 * exports the cleaned-up text, and overwrites the text with the result of I18n.Get. Texts driven
 * by a data-binding leaf on the same GameObject are left out of the table.
 */
namespace ProjectAutomata
{
    using System;
    using System.Collections.Generic;
    using UI.DataBindings;

    public class TextMeshProLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // Exact type match, so subclasses of TextMeshProUGUI are not claimed by this
            // localizer.
            return obj.GetType() == typeof(TMPro.TextMeshProUGUI);
        }

        public override void Localize(object target, string key)
        {
            var tmp = (TMPro.TextMeshProUGUI)target;
            tmp.text = I18n.Get(key, tmp.text);
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            var tmp = (TMPro.TextMeshProUGUI)target;
            if (IsBound<DataBindingTMProTextLeaf>(tmp, binding => binding.text) ||
                IsBound<DataBindingTMProParameterizedTextLeaf>(tmp, binding => binding.text))
                //this text is bound, it will be localized somewhere else
                return;

            var key = LocalizationUtility.GetKeyFromHierarchy(tmp.gameObject);
            table.Add(new LocalizationTableEntry(key, tmp));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var tmp = ((TMPro.TextMeshProUGUI)target);
            exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(tmp.text)));
        }

        /// <summary>
        /// True when any T component on tmp's own GameObject returns tmp itself from the getter;
        /// components elsewhere in the hierarchy are not checked.
        /// </summary>
        private bool IsBound<T>(TMPro.TextMeshProUGUI tmp, Func<T, TMPro.TextMeshProUGUI> boundObjectGetter)
        {
            var bindings = tmp.GetComponents<T>();
            foreach (T t in bindings)
            {
                var textText = boundObjectGetter(t);
                if (tmp == textText)
                    return true;
            }

            return false;
        }
    }
}

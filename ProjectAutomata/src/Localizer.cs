/*
 * Abstract base for localizers. CanLocalize picks the localizer, InitializeTable registers
 * entries, Localize writes translations into the target and Export collects keys with their
 * current text.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    public abstract class Localizer : ILocalizer
    {
        public abstract bool CanLocalize(object obj);

        public abstract void Localize(object target, string key);

        public abstract void InitializeTable(object target, ICollection<LocalizationTableEntry> table);

        public abstract void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported);

        public static int GetPriority(ILocalizer localizer)
        {
            var att = localizer.GetType().GetCustomAttributes(
                typeof(LocalizerAttribute), 
                true).FirstOrDefault() as LocalizerAttribute;
            // Inherited LocalizerAttributes count too, and a localizer without one gets priority
            // 0.
            return att != null ? att.priotity : 0;
        }
    }
}

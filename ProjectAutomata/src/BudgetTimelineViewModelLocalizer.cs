/*
 * Translates and exports the titles of a BudgetTimelineViewModel's time size elements, keying each
 * title by the element's one-based position in the array.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class BudgetTimelineViewModelLocalizer : Localizer
    {
        const string KEY_PREFIX = "budgettimelineviewmodel";

        const string TIME_SIZE_ELEMENT_PREFIX = "timesizeelement";

        public override bool CanLocalize(object obj)
        {
            return obj is BudgetTimelineViewModel;
        }

        public override void Localize(object target, string key)
        {
            var model = (BudgetTimelineViewModel)target;
            // Keys are one-based: the element at index 0 uses
            // "budgettimelineviewmodel.timesizeelement1" and index 1 uses
            // "budgettimelineviewmodel.timesizeelement2". The current title is the fallback passed
            // to I18n.Get.
            for (int i = 0; i < model.timeSizeElements.Length; ++i)
            {
                var element = model.timeSizeElements[i];
                element.title = I18n.Get(string.Format("{0}.{1}{2}", KEY_PREFIX, TIME_SIZE_ELEMENT_PREFIX, i + 1), element.title);
            }
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            // The entry has no key group, and Localize and Export build their own keys instead of
            // using the entry key.
            table.Add(new LocalizationTableEntry(KEY_PREFIX, (BudgetTimelineViewModel)target, null));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var model = (BudgetTimelineViewModel)target;
            for (int i = 0; i < model.timeSizeElements.Length; ++i)
            {
                var element = model.timeSizeElements[i];
                // Uses the same key scheme as Localize so exported keys line up with the ones read
                // back. Titles are exported without CleanUpText.
                exported.Add(new LanguageData.LanguageKey(string.Format("{0}.{1}{2}", KEY_PREFIX, TIME_SIZE_ELEMENT_PREFIX, i + 1), element.title));
            }
        }
    }
}

/*
 * Localizer for DataBindingTooltipLeaf components that works on their parameterizedText. It
 * registers a key derived from the object's hierarchy, exports the cleaned-up text, and replaces
 * the text with the result of I18n.Get.
 */
using System.Collections.Generic;
using UI.DataBindings;

namespace ProjectAutomata
{
    public class ParameterizedTooltipLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // Exact type comparison, so subclasses of DataBindingTooltipLeaf are not handled here.
            return obj.GetType() == typeof(DataBindingTooltipLeaf);
        }

        public override void Localize(object target, string key)
        {
            var tooltip = (DataBindingTooltipLeaf)target;
            tooltip.parameterizedText = I18n.Get(key, tooltip.parameterizedText);
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            var tooltip = (DataBindingTooltipLeaf) target;
            var key = LocalizationUtility.GetKeyFromHierarchy(tooltip.gameObject);
            table.Add(new LocalizationTableEntry(key, tooltip));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var tooltip = ((DataBindingTooltipLeaf)target);
            exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(tooltip.parameterizedText)));
        }
    }
}

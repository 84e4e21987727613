/*
 * Localizer for OpenSimpleTextTooltip text that follows the same register, export and translate
 * steps as the other component localizers.
 */
using System.Collections.Generic;
using UI.DataBindings;

namespace ProjectAutomata
{
    public class TooltipLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // Exact type match, so subclasses are not handled.
            return obj.GetType() == typeof(OpenSimpleTextTooltip);
        }

        public override void Localize(object target, string key)
        {
            var tooltip = (OpenSimpleTextTooltip)target;
            tooltip.text = I18n.Get(key, tooltip.text);
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            var tooltip = (OpenSimpleTextTooltip) target;
            // The suffix keeps this key apart from a text key built from the same GameObject: a
            // text and a tooltip on one object get K and K.tooltip.
            var key = LocalizationUtility.GetKeyFromHierarchy(tooltip.gameObject) + ".tooltip";
            table.Add(new LocalizationTableEntry(key, tooltip));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var tooltip = ((OpenSimpleTextTooltip)target);
            exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(tooltip.text)));
        }
    }
}

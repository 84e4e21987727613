/*
 * Localizes the parameterized text of a DataBindingTMProParameterizedTextLeaf under a key derived
 * from its GameObject hierarchy.
 */
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class ParameterizedBindingLocalizer : Localizer
    {
        public override bool CanLocalize(object obj)
        {
            // An exact type match, so subclasses are not accepted.
            return obj.GetType() == typeof(DataBindingTMProParameterizedTextLeaf);
        }

        public override void Localize(object target, string key)
        {
            var leaf = (DataBindingTMProParameterizedTextLeaf)target;
            // Uses the key supplied by the caller, which InitializeTable produced from the
            // hierarchy, so renaming or moving the object changes the key.
            leaf.parameterizedText = I18n.Get(key, leaf.parameterizedText);
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            var leaf = (DataBindingTMProParameterizedTextLeaf)target;
            string key = LocalizationUtility.GetKeyFromHierarchy(leaf.gameObject);
            table.Add(new LocalizationTableEntry(key, leaf));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            var leaf = (DataBindingTMProParameterizedTextLeaf)target;
            // Exports under tableKey, the entry's hierarchy key, with cleaned text.
            exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(leaf.parameterizedText)));
        }
    }
}

/*
 * Localizes the descriptions of a campaign's steps and of each step's objectives, using per-object
 * keys from a map that SetKeyMap must supply first. Without that map, Localize and Export log an
 * error and change or export nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class CampaignLocalizer : Localizer
    {
        /// <summary>
        /// Maps each step or objective object to its key suffix, and stays null until SetKeyMap is
        /// called.
        /// </summary>
        Dictionary<object, string> _keyMap;

        public void SetKeyMap(Dictionary<object, string> keyMap)
        {
            // The caller's dictionary is copied, so later changes to it do not alter the keys used
            // here.
            _keyMap = new Dictionary<object, string>(keyMap);
        }

        public override bool CanLocalize(object obj)
        {
            return obj is CampaignConfig;
        }

        public override void Localize(object target, string key)
        {
            if (_keyMap == null) { LogKeyMapError(); return; }

            var campaignConfig = (CampaignConfig)target;

            foreach (var step in campaignConfig.steps)
            {
                step.description = I18n.Get(GetKey(step), step.description);
                foreach (var obj in step.objectives)
                {
                    obj.description = I18n.Get(GetKey(obj), obj.description);
                }
            }
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            var campaignConfig = (CampaignConfig)target;
            // The entry is keyed by the config's name and does not need the key map.
            table.Add(new LocalizationTableEntry(campaignConfig.name, campaignConfig));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            if (_keyMap == null) { LogKeyMapError(); return; }
            
            var campaignConfig = (CampaignConfig)target;
            foreach (var step in campaignConfig.steps)
            {
                exported.Add(new LanguageData.LanguageKey(GetKey(step), LocalizationUtility.CleanUpText(step.description)));
                foreach (var obj in step.objectives)
                {
                    exported.Add(new LanguageData.LanguageKey(GetKey(obj), LocalizationUtility.CleanUpText(obj.description)));
                }
            }
        }

        /// <summary>
        /// Prefixes the mapped suffix with "campaign.", so a step mapped to "intro" gets
        /// "campaign.intro". An object missing from the map makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        string GetKey(object obj)
        {
            return "campaign." + _keyMap[obj];
        }

        void LogKeyMapError()
        {
            Debug.LogError("Key map must be initialized by invoking SetKeyMap.");
        }
    }
}

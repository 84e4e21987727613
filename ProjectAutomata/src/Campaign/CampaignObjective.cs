/*
 * Base asset type for one campaign goal: a subclass decides completion in CheckCompleted from the
 * shared statistics, while the base class holds the text, the linked help entry and the progress
 * label. Reset clears progress and completion; since the base only ever clears them, the derived
 * check is where they become set.
 */
using System;
using UnityEngine;
using ProjectAutomata;

namespace Campaign
{
    public abstract class CampaignObjective : ScriptableObject
    {
        protected bool _isCompleted;

        public string localizationKey;
        
        [TextArea]
        public string description;
        public HelpPanelEntry associatedEntry;

        [Tooltip("If true - progress string will be disabled, example: 'Build building 0/10' will be shown as 'Build building'")]
        public bool neverShowProgressAmount;

        protected string progressString;

        public bool isCompleted
        {
            get { return _isCompleted; }
        }

        /// <summary>
        /// Uses the name from a CampaignObjectiveNameAttribute, searching inherited attributes too,
        /// and falls back to the type's own name.
        /// </summary>
        public static string GetDisplayNameForType(Type objectiveType)
        {
            var attribute = (CampaignObjectiveNameAttribute) ReflectionHelper.GetAttribute(objectiveType, typeof(CampaignObjectiveNameAttribute), true);
            if (attribute == null)
            {
                return objectiveType.Name;
            }

            return attribute.name;
        }
        
        public virtual void Reset()
        {
            progressString = null;
            _isCompleted = false;
        }

        public abstract void CheckCompleted(CampaignStatistics statistics);

        /// <summary>
        /// Runs from the asset's context menu in the editor and derives the key from the
        /// description text.
        /// </summary>
        [ContextMenu("Initialize Localization Key")]
        public void InitializeLocalizationKey()
        {
            localizationKey = CampaignLocalizationUtility.GetLocalizationKey(description);
        }

        /// <summary>
        /// Returns null instead of the progress text when progress is hidden, so callers receive
        /// only the label.
        /// </summary>
        public string GetProgressString()
        {
            if (neverShowProgressAmount)
                return null;
            return progressString;
        }
    }
}

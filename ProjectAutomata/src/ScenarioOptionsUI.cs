/*
 * Scenario options screen. It holds localized option names, descriptions, enum value labels and
 * on/off words, plus the game mode used for scenarios. Each option is described by a
 * DifficultyOptionDescriptionModel built from the option's display name and description.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioOptionsUI : ConfigurableOptionsUI
    {
        [Serializable]
        [LocalizedType]
        public class Localizations
        {
            [System.Serializable]
            [LocalizedType]
            public class Option
            {
                /// <summary>
                /// Localized display name, set through the constructor.
                /// </summary>
                public string name;

                [TextArea]
                public string description;

                public Option(string name)
                {
                    this.name = name;
                }
            }

            [System.Serializable]
            [LocalizedType]
            public class EnumOption : Option
            {
                /// <summary>
                /// Localized labels for the option's values.
                /// </summary>
                public string[] values;

                public EnumOption(string name) : base(name)
                {
                }
            }

            [Header("Generic")]
            public string enabled;
            public string disabled;
            public string eventsCategoryName;
        }

        public Localizations localizations;
        public GameMode scenarioGameMode;

        /// <summary>
        /// Every option gets the same model type whatever its kind, and the flag is always false.
        /// </summary>
        protected override OptionDescriptionModel GetDescription(NewGameOption option) 
        { 
            return new DifficultyOptionDescriptionModel(option.displayName, option.description, false); 
        }
    }
}

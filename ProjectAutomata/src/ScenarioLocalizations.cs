/*
 * Localized strings for the scenario screen, split into labels for the scenario panel settings and
 * warning messages, each kept in a nested serializable class.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
[LocalizedType]
[CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Scenario Localizations")]
public class ScenarioLocalizations : ScriptableObject
{
    [LocalizedType]
    [Serializable]
    public class ScenarioPanelProperties
    {
        public string gameModule;
        public string demolishing;
        public string bankruptcy;
        public string loans;
        public string seed;
        public string money;
        public string demand;
        public string prices;
        public string upkeep;
        public string terraforming;
    }

    [LocalizedType]
    [Serializable]
    public class Warnings
    {
        public string missingProduct;
        /// <summary>
        /// TextArea gives these longer warnings a multi-line box in the Unity inspector.
        /// </summary>
        [TextArea]
        public string missingModule;
        [TextArea]
        public string differentModule;
    }

    public ScenarioPanelProperties scenarioPanel;
    public Warnings warnings;
}
}

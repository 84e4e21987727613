/*
 * Editor actions for the current scenario. Exporting writes the scenario through ScenarioExporter,
 * sets a stat and opens a dialog whose confirm action restarts the application; regenerating asks
 * the scenario manager to rebuild the map.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ScenarioEditorViewModel : MonoBehaviour
    {
        [Serializable]
        [LocalizedType]
        public class Localizations
        {
            public string scenarioExported;
            public string reloadGameInfo;
            public string exit;
        }

        public ScenarioExporter scenarioExporter;

        public EasyDialog dialog;

        public Localizations localizations;

        public GeneralLocalizations generalLocalizations;

        /// <summary>
        /// Optional; the export skips it when unset.
        /// </summary>
        public Stat scenariosCratedStat;

        public void ExportMap()
        {
            var scenario = ScenarioManager.instance.scenario;
            // With no scenario, the export only logs an error and returns.
            if(!scenario) {
                UnityEngine.Debug.LogError("No scenario to export!");
                return;
            }
            scenarioExporter.Export(scenario);
            scenariosCratedStat?.SetValue(1.0f, true);
            // The dialog's confirm button calls RestartApp; the other button uses the general
            // cancel text.
            dialog.Open(localizations.scenarioExported, localizations.reloadGameInfo, localizations.exit, generalLocalizations.ui.cancel, RestartApp);
        }

        public void RegenerateMap()
        {
            ScenarioManager.instance.RegenerateScenarioMap();
        }

        private void RestartApp()
        {
            // The executable path comes from the data folder path with "_Data" replaced by ".exe",
            // for example "Game_Data" becomes "Game.exe". This instance quits after starting the
            // new process.
            Process.Start(Application.dataPath.Replace("_Data", ".exe"));
            Application.Quit();
        }
    }
}

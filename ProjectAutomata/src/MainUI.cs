/*
 * Exposes flags that the main HUD binds to decide which panels and buttons appear. They are read
 * live from the active player and the tech tree and scenario managers. Once the world is ready,
 * the bug reporter toggle is shown or hidden by the game version setting.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class MainUI : MonoBehaviour, IWorldReadyListener
    {
        [FormerlySerializedAs("_bugreporterButton")]
        public GameObject bugreporterToggleUiElement;

        public GeneralLocalizations localizations;

        public EasyDialog easyDialog;

        /// <summary>
        /// False whenever the active actor is not an IPlayer, which keeps the money panel and time
        /// controls hidden.
        /// </summary>
        public bool headquartersPlaced => Player.activeActor is IPlayer player ? player.hqBuilt : false;

        public bool techTreeButtonVisible => ManagerBehaviour<TechTreeManager>.instance.isEnabled;

        public bool isScenarioActive => ManagerBehaviour<ScenarioManager>.instance.isScenarioActive;

        public bool isScenarioEditorActive => ManagerBehaviour<ScenarioManager>.instance.isEditing;

        public bool localPlayerExists => Player.localPlayerExists;

        public bool isMonetPanelVisible
        {
            // Hidden while a scenario is being edited or before headquarters exist.
            get { return !isScenarioEditorActive && (headquartersPlaced); }
        }

        public bool areTimeControlsVisible
        {
            get { return !isScenarioEditorActive && (headquartersPlaced); }
        }

        public bool isEduVersion => false;

        public void ShowLastHelp()
        {
            // Does nothing when HelpManager has no last help entry.
            if (ManagerBehaviour<HelpManager>.instance.lastInfo)
                ManagerBehaviour<HelpManager>.instance.Show(ManagerBehaviour<HelpManager>.instance.lastInfo);
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
			bugreporterToggleUiElement.SetActive(GameVersion.Get().bugreporterEnabled);
        }
    }
}

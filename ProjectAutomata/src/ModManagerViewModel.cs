/*
 * Backs the mod manager screen. It mirrors ModLoader's ordered mod list into reusable ModViewModel
 * objects and lets the player move dependency-free mods up or down, saving the new order at once.
 * It also tracks whether an order or enabled change needs a restart. Leaving the screen either
 * runs the requested navigation directly or, after changes, first opens a confirmation dialog that
 * offers restarting the application.
 */
namespace ProjectAutomata {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    ///     This class encapsulates the data displayed by instances of ModElementUI.cs This also acts as the adapter for
    ///     ListView.cs
    /// </summary>
    public class ModManagerViewModel : MonoBehaviour {

        public NavigationMenuUI _mainNavigation;
        
        
        /// <summary>
        /// Entries are reused by position across refreshes, and each subscribes to enabledChanged
        /// only when first created.
        /// </summary>
        public List<ModViewModel> mods { get; } = new List<ModViewModel>();
        public bool hasAnyMods => mods.Count > 0;
        
        public ModViewModel selectedMod { get; private set; }
        public bool hasSelectedMod => selectedMod != null;

        /// <summary>
        /// The ordered ModInstance list that SwapMods edits and SetModOrder saves.
        /// </summary>
        private List<ModInstance> _modModels = new List<ModInstance>();
        private bool _restartRequired;
        
        public string assetViewerSceneName = "AssetViewer";

        public void ShowDetailsForMod(ModViewModel mod) {
            selectedMod = mod;
        }

        public void HideModDetails() {
            ShowDetailsForMod(null);
        }

        public void MoveModUp(ModViewModel mod) {
            SwapMods(mod, -1);
            UpdateUI();
        }
        
        public void MoveModDown(ModViewModel mod) {
            SwapMods(mod, +1);
            UpdateUI();
        }

        public void GoBack() {
            OnLeavingModManager(() =>
            {
                MainMenu.instance.NavigateTo(MainMenu.ViewId.GAME_MODES);
            });
        }

        /// <summary>
        /// When a restart is needed, the dialog receives RestartApp and the callback as its two
        /// actions.
        /// </summary>
        private void OnLeavingModManager(Action callback)
        {
            if (!_restartRequired)
            {
                callback();
                return;
            }

            var confirmation = MainMenu.instance.dialog;
            var config = MainMenu.instance.dialogs.modsChanged;
                           
            confirmation.Open(config.title, config.body, config.option1, config.option2, RestartApp, callback);
        }

        private void RestartApp()
        {
            // Derives the executable path from the data folder path. Example: a data path ending
            // in Game_Data becomes one ending in Game.exe.
            Process.Start(Application.dataPath.Replace("_Data", ".exe"));
            Application.Quit();
        }

        public void LoadAssetViewer()
        {
            OnLeavingModManager(() =>
            {
                MainMenu.instance.Hide();
                SceneManager.LoadScene(assetViewerSceneName);
            });
        }

        /// <summary>
        /// There is no bounds check, so callers must move only a mod whose canMoveUp or canMoveDown
        /// is true, or the neighbour index falls outside the list. The whole list is saved so that
        /// SetModOrder records the index of every dependency-free mod.
        /// </summary>
        private void SwapMods(ModViewModel mod, int moveBy) {
            ModInstance model = mod.modModel;
            int index = _modModels.IndexOf(model);
            int otherIndex = index + moveBy;

            _modModels[index] = _modModels[otherIndex];
            _modModels[otherIndex] = model;
            ModLoader.instance.SetModOrder(_modModels);

            _restartRequired = true;
        }
        
        /// <summary>
        /// GetAllMods appends to the list it is given, which is why _modModels is cleared first.
        /// The first and last flags drive canMoveUp and canMoveDown.
        /// </summary>
        private void UpdateUI() {
            _modModels.Clear();
            ModLoader.instance.GetAllMods(true, _modModels);

            for (int i = 0; i < _modModels.Count; i++) {
                ModInstance modModel = _modModels[i];
                ModViewModel mod;
                
                if (i < mods.Count) {
                    mod = mods[i];
                }
                else {
                    mod = new ModViewModel();
                    mod.enabledChanged += OnModEnabledStateChanged;
                    mods.Add(mod);
                }
                
                mod.SetModel(modModel);
                mod.isFirstMod = i == 0;
                mod.isLastMod = i == _modModels.Count - 1;
            }
        }

        private void OnModEnabledStateChanged(ModViewModel mod, bool isEnabled)
        {
            _restartRequired = true;
        }

        /// <summary>
        /// Skips the first refresh when no ModLoader instance exists.
        /// </summary>
        void Awake()
        {
            ModLoader loader = ModLoader.instance;
            if(!loader)
                return;
            
            UpdateUI();
        }

        /// <summary>
        /// Each visit to the screen starts with no pending restart and hides the main navigation
        /// until the screen is disabled.
        /// </summary>
        void OnEnable()
        {
            _restartRequired = false;
            _mainNavigation.gameObject.SetActive(false);
        }

        void OnDisable()
        {
            _mainNavigation.gameObject.SetActive(true);
        }
    }
}

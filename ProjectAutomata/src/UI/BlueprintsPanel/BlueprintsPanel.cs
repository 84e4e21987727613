/*
 * Drives the blueprint list panel through three modes: default, creating a new blueprint, and
 * placing a selected one. GoToMode hides the buttons, cost panel and delete popup, then turns on
 * what the chosen mode needs and starts the matching build mode. Update stops placement when
 * nothing is selected and, during creation, refreshes the save button and the cost panel every
 * frame. The list of BlueprintUIEntry objects is rebuilt from the loaded blueprints through a pool
 * on Show, after saving, and on deletion events. An upload screen locks game input while shown and
 * unlocks it when hidden or when the panel is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace UI.BlueprintsPanel
{
    public class BlueprintsPanel : MonoBehaviour
    {
        public Button saveBlueprintButton;
        public Button newBlueprintButton;

        [Header("Delete layout PopUp")] public GameObject deleteLayoutPopUp;
        public Button deleteLayoutYesButton;
        public Button deleteLayoutNoButton;

        [Space(10)] public BlueprintCostPanel costPanel;
        private BlueprintPanelMode _mode;
        private BlueprintUIEntry _selectedBlueprintEntry;

        private ConstructionBarBuiltInBehaviours _constructionBar;

        [Space(10)] public ThemedSVGAsset defaultBlueprintIcon;
        public ThemedSVGAsset roadsBlueprintIcon;
        public ThemedSVGAsset railsBlueprintIcon;

        [Space(10)] public GameObject uploadScreen;
        private bool _uploadingScreenEnabled;

        [HideInInspector] public bool steamInitialized;

        /// <summary>
        /// Set in Awake, so the last panel to wake is the one reached through instance.
        /// </summary>
        private static BlueprintsPanel _instance;

        public static BlueprintsPanel instance { get { return _instance; } }
        private Pool<BlueprintUIEntry> _entriesPool = new Pool<BlueprintUIEntry>(0, null);
        public BlueprintUIEntry selectedBlueprintEntry => _selectedBlueprintEntry;

        private void Awake()
        {
            _instance = this;
            saveBlueprintButton.onClick.AddListener(SaveCurrentBlueprint);
            newBlueprintButton.onClick.AddListener(OnNewBlueprint);
            deleteLayoutYesButton.onClick.AddListener(DeleteCurrentBlueprint);
            deleteLayoutNoButton.onClick.AddListener(GoToDefaultMode);

            // Default mode is entered before Hide so that the buttons and the popup start in a
            // known state.
            GoToDefaultMode();

            Hide();
        }

        public void OpenDeleteConfirmationPopUp(BlueprintUIEntry blueprintToDelete)
        {
            // GoToDefaultMode clears the selection, so it must run before the entry to delete is
            // stored.
            GoToDefaultMode();
            _selectedBlueprintEntry = blueprintToDelete;
            deleteLayoutPopUp.SetActive(true);
        }

        private void DeleteCurrentBlueprint()
        {
            // Deletes by the name of the entry chosen in OpenDeleteConfirmationPopUp, then returns
            // to default mode, which clears the selection and hides the popup.
            Blueprints.BlueprintsSaveLoad.DeleteFromDisk(_selectedBlueprintEntry.blueprintName);
            GoToDefaultMode();
        }

        private void Update()
        {
            // Placement can't continue without a selected entry, for example after a return to
            // default mode, so the place mode is stopped.
            if (_selectedBlueprintEntry == null && BuildModes.BlueprintPlaceMode.instance.enabled)
            {
                BuildModes.BlueprintPlaceMode.instance.StopMode();
            }

            if (_mode == BlueprintPanelMode.CreatingNewBlueprint)
            {
                bool disableCreationUi =
                    BuildModes.BlueprintCreateMode.instance.blueprintCreationData.IsEmpty();
                bool maxAmountExceeded =
                    BuildModes.BlueprintCreateMode.instance.blueprintCreationData.MaxAmountExceeded();
                
                // Save is offered only when the selection is non-empty and within the amount
                // limits; the cost panel stays visible even when the limit is exceeded.
                saveBlueprintButton.gameObject.SetActive(!disableCreationUi && !maxAmountExceeded);
                costPanel.gameObject.SetActive(!disableCreationUi);
                
                if (!disableCreationUi)
                {
                    // Costs are rebuilt on every frame during creation so they follow the
                    // selection as it changes.
                    costPanel.ShowCostOfAllObjects(BuildModes.BlueprintCreateMode.instance.blueprintCreationData);
                }
            }

            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Update();
            }
        }

        private void GoToDefaultMode()
        {
            GoToMode(BlueprintPanelMode.Default);
        }

        public void GoToMode(BlueprintPanelMode newMode)
        {
            _mode = newMode;

            // Everything is hidden first, and each mode then turns on only what it needs.
            saveBlueprintButton.gameObject.SetActive(false);
            newBlueprintButton.gameObject.SetActive(false);
            costPanel.gameObject.SetActive(false);
            deleteLayoutPopUp.SetActive(false);

            switch (newMode)
            {
                case BlueprintPanelMode.CreatingNewBlueprint:
                    _selectedBlueprintEntry = null;
                    BuildModes.BlueprintCreateMode.instance.StartMode();
                    break;
                case BlueprintPanelMode.Default:
                    _selectedBlueprintEntry = null;
                    newBlueprintButton.gameObject.SetActive(true);
                    break;
                case BlueprintPanelMode.PlacingBlueprint:
                    // Requires _selectedBlueprintEntry to be set beforehand, as SelectForPlacing
                    // does; this case leaves it unchanged.
                    BuildModes.BlueprintPlaceMode.instance.StartMode(_selectedBlueprintEntry.blueprint);
                    costPanel.gameObject.SetActive(true);
                    break;
            }
        }

        public List<BlueprintUIEntry> entries = new List<BlueprintUIEntry>();

        /// <summary>
        /// Returns every current entry to the pool before taking one per loaded blueprint, so
        /// entries are reused instead of piling up.
        /// </summary>
        public void RefreshEntries()
        {
            foreach (var entry in entries)
            {
                _entriesPool.Recycle(entry);
            }
            
            entries.Clear();
            
            for (int i = 0; i < Blueprints.BlueprintsSaveLoad.loadedBlueprints.Count; i++)
            {
                Blueprints.Blueprint blueprint = Blueprints.BlueprintsSaveLoad.loadedBlueprints[i];
                BlueprintUIEntry newEntry = _entriesPool.Get(16);
                newEntry.SetBlueprint(blueprint);

                entries.Add(newEntry);
            }
        }

        private void OnNewBlueprint()
        {
            GoToMode(BlueprintPanelMode.CreatingNewBlueprint);
        }

        public void SaveCurrentBlueprint()
        {
            // The order matters: default mode clears the old selection, RefreshEntries creates an
            // entry for the new blueprint, and SelectEntry then finds that entry by reference and
            // switches to placing.
            Blueprints.Blueprint newBlueprint = BuildModes.BlueprintCreateMode.instance.SaveBlueprint(null);
            BuildModes.BlueprintCreateMode.instance.StopMode();
            GoToMode(BlueprintPanelMode.Default);
            RefreshEntries();
            SelectEntry(newBlueprint);
        }

        public void Show(ConstructionBarBuiltInBehaviours constructionBar)
        {
            _constructionBar = constructionBar;
            // Blueprints are reloaded each time the panel opens.
            Blueprints.BlueprintsSaveLoad.LoadAllBlueprints();
            gameObject.SetActive(true);
            RefreshEntries();
        }

        public void OnCloseButtonPressed()
        {
            _constructionBar.CloseCurrentBar();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // While the panel is enabled, every blueprint deletion rebuilds the list.
            Blueprints.BlueprintsSaveLoad.onBlueprintDeleted += this.RefreshEntries;
        }

        private void OnDisable()
        {
            // Hides the upload screen so its input lock isn't left held after the panel closes.
            DisableUploadingScreen();
            Blueprints.BlueprintsSaveLoad.onBlueprintDeleted -= this.RefreshEntries;
        }

        private void OnBlueprintUploadSuccessful(Blueprints.Blueprint blueprint)
        {
            Blueprints.BlueprintsSaveLoad.RewriteExistingOnDisk(blueprint);
            DisableUploadingScreen();
        }

        private void OnBlueprintUploadFailed()
        {
            RefreshEntries();
            DisableUploadingScreen();
        }

        public void StartBlueprintUpload(Blueprints.Blueprint blueprint)
        {
            StartCoroutine(UploadBlueprintRoutine(blueprint));
        }

        /// <summary>
        /// Shows the upload screen, then waits 0.02 seconds of real time and one more frame.
        /// </summary>
        IEnumerator UploadBlueprintRoutine(Blueprints.Blueprint blueprint)
        {
            EnableUploadingScreen();

            yield return new WaitForSecondsRealtime(0.02f);
            yield return null;
        }

        public void SelectLocalForPlacing(string blueprintName)
        {
            foreach (BlueprintUIEntry entry in entries)
            {
                // Only local blueprints can match; workshop-loaded ones with the same name are
                // skipped, and the first local match is used.
                if (entry.blueprint.isLoadedFromWorkshop)
                    continue;

                if (entry.blueprintName != blueprintName)
                    continue;

                SelectForPlacing(entry);
                return;
            }
        }

        public void SelectForPlacing(BlueprintUIEntry entry)
        {
            // Any running create or place mode is stopped before the new selection starts
            // placement.
            if (BuildModes.BlueprintCreateMode.instance.enabled)
            {
                BuildModes.BlueprintCreateMode.instance.StopMode();
            }

            if (BuildModes.BlueprintPlaceMode.instance.enabled)
            {
                BuildModes.BlueprintPlaceMode.instance.StopMode();
            }

            _selectedBlueprintEntry = entry;
            GoToMode(BlueprintPanelMode.PlacingBlueprint);
        }

        public void Toggle(ConstructionBarBuiltInBehaviours constructionBar)
        {
            if (gameObject.activeSelf)
            {
                Hide();
                return;
            }

            Show(constructionBar);
        }

        public void SelectEntry(Blueprints.Blueprint blueprint)
        {
            foreach (BlueprintUIEntry entry in entries)
            {
                // Matches by reference, so the blueprint must be the same object that
                // RefreshEntries made an entry for.
                if (entry.blueprint != blueprint)
                    continue;

                SelectForPlacing(entry);
                return;
            }

            Debug.LogError("Cant select blueprint! " + blueprint);
        }

        public void EnableUploadingScreen()
        {
            // The flag keeps LockInput and UnlockInput paired when the screen is enabled or
            // disabled twice.
            if (_uploadingScreenEnabled)
                return;
            
            Debug.Log("EnableUploadingScreen");
            _uploadingScreenEnabled = true;
            InputManager.instance.LockInput();
            uploadScreen.SetActive(true);
            // Restarts the animation from its beginning each time the screen opens.
            uploadScreen.GetComponent<Animator>().Play("autosave-animation", -1, 0.0f);
        }

        public void DisableUploadingScreen()
        {
            if (!_uploadingScreenEnabled)
                return;
            
            _uploadingScreenEnabled = false;
            InputManager.instance.UnlockInput();
            uploadScreen.SetActive(false);
        }
    }
}

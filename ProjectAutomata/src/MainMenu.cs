using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata {
	/// <summary>
	/// Kept across scene loads through DontDestroyOnLoad in Awake; the game scene reuses this menu
	/// as its pause menu, so isIngame switches the behaviour of Show and Hide.
	/// </summary>
	public class MainMenu : CachedManagerBehaviour<MainMenu> {
		[HeaderAttribute("DEBUG")]	
		public bool isIngame;
		/// <summary>
		/// Time scale saved by Show while in game, so Hide can restore it instead of forcing 1.
		/// </summary>
		private float _timeScale;
		public GameModule standardModule;
		public GameModule module2130;
		public CampaignConfig campaign2130;
		public CampaignConfig campaignVanilla;
        public MainMenuDialogConfig dialogs;
		private static bool returnedFromGame;
		/// <summary>
		/// False when no instance exists, so callers need no null check of their own.
		/// </summary>
		public static bool IsShown => instance != null && instance.isShown;
		public bool isActive {
			get => mainMenuWrappedObject.activeInHierarchy;
		}
		public bool isShown {
			get => mainMenuWrappedObject.activeInHierarchy;
		}
		        /// <summary>
        /// Any post-load behavior that builds on top of the base
        /// main menu loading sequence (i. e. load a savegame, a campaign save etc.)
        /// is assigned here right before the main menu scene loads and runs once in <see cref="Start"/>.
        /// </summary>
        private static System.Action<MainMenu> executeOnMainMenuLoaded;

		/// <summary>
		/// Hiding on destroy restores the saved time scale, so a paused game never outlives its
		/// menu.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			Hide();
		}

		public void Show() {
			if (isIngame) {
				// Show overwrites this saved value every time, so calling Show twice without Hide
				// stores 0 and Hide then leaves the game paused.
				_timeScale = Time.timeScale;
				Time.timeScale = 0;

				// NOTE: If we are not in the tutorial, property
				// remove edit mode settings from the world.
				if (!TutorialManager.instance || !TutorialManager.instance.isTutorialActive) {
					EditMode.StopEditModes();
				}
			}
			mainMenuWrappedObject.SetActive(true);
		}
		public void Hide() {
			if (isIngame) {
				Time.timeScale = _timeScale;
			}

			mainMenuWrappedObject.SetActive(false);
			if (dialog) dialog.Close();
			if (saveGameDialog.activeSelf) saveGameDialog.SetActive(false);
		}
		#region MainMenu
        public GameObject mainMenuMainObject;
        public GameObject mainMenuWrappedObject;
        public Canvas loadingOverlayCanvas;
        [FormerlySerializedAs("_mainNavigation")]
		public NavigationMenuUI mainNavigation;
        public GameObject moduleLoadingOverlay;
        public TMP_Text moduleLoadingName;
        public string gameSceneName = "game";
        public string mainMenuSceneName = "MainMenu";
		/// <summary>
		/// Lets a single bool handler, such as a UI toggle event, drive both Show and Hide.
		/// </summary>
		public void SetVisible(bool visible) {
			if (visible) {
				Show();
			}
			else {
				Hide();
			}
		}

		public void Toggle() {
			// Uses activeSelf rather than isShown, so the toggle follows the object's own flag
			// even when a parent is inactive.
			if (mainMenuWrappedObject.activeSelf) {
				Hide();
			} else {
				Show();
			}
		}	


		public void Awake() {
			// Both objects survive scene loads; the loading overlay has to stay on screen while
			// StartGameAsync swaps scenes.
			DontDestroyOnLoad(mainMenuMainObject);
			DontDestroyOnLoad(loadingOverlayCanvas.gameObject);

			// Always make sure the loading scene time scale is 1.
			Time.timeScale = 1;

			// The static flag outlives the destroyed instance, so after a return from the game the
			// fresh menu opens already visible.
			if (returnedFromGame) {
				mainMenuWrappedObject.SetActive(true);
			}
		}

		private void Start() {
            
			// The callback runs once and is then cleared, so a later load of the menu scene does
			// not repeat it.
			if (executeOnMainMenuLoaded != null) {
				executeOnMainMenuLoaded(this);
				executeOnMainMenuLoaded = null;
			}

			// Yeet all unfinished sounds from the last game.
			SoundManager.instance.ClearSnapshots();
		}

		[ContextMenu("Start game")]
		public void StartGame() {
			// Runs before the coroutine starts, so the flag is recorded even if loading fails.
			MainMenuPopupController.RememberPlayedOnce();

			AnalyticsManager.instance?.StartingGame();

			StartCoroutine(StartGameAsync());
		}


		/// <summary>
		/// Order matters: overlay on, menu hidden, music fade, unload of unused assets, then the
		/// scene load, and only then overlay off and isIngame set.
		/// </summary>
		IEnumerator StartGameAsync() {

			loadingOverlayCanvas.enabled = true;
			// SVG images are refreshed by hand so the overlay draws correctly on the first frame
			// it is enabled.
			foreach (var svg in loadingOverlayCanvas.GetComponentsInChildren<SVGImporter.SVGImage>()) {
				svg.UpdateRenderer();
			}

			Hide();

			ManagerBehaviour<MusicSoundManager>.instance.Fadeout();
			// Waits in real time because the time scale may be 0 at this point.
			yield return new WaitForSecondsRealtime(ManagerBehaviour<MusicSoundManager>.instance.fadeOutTime);

            var stopwatch = Stopwatch.StartNew();
            yield return Resources.UnloadUnusedAssets();
            stopwatch.Stop();

            Debug.LogFormat("Freed up memory in {0:0.000} seconds.", stopwatch.Elapsed.TotalSeconds);


            stopwatch.Reset();
            stopwatch.Start();

            yield return SceneManager.LoadSceneAsync(gameSceneName);

            stopwatch.Stop();
            Debug.LogFormat("Scene '{0}' loaded in {1:0.000} seconds.", gameSceneName, stopwatch.Elapsed.TotalSeconds);

			loadingOverlayCanvas.enabled = false;
            // Set only after the scene has loaded, so the game-only menu entries switch on
            // together with the game.
            isIngame = true;

		}
		
		public void PrepareGame(
			GameModule module,
			WorldParameters worldParameters, DifficultyParameters difficultyParameters,
			WGUserSpecification specification,
			List<KeyValuePair<string,int>> customValues
		) {
			// Only stages the world settings; nothing loads until StartGame runs.
			WorldStartupParameters.Stage(
				new WorldStartupParameters.WorldSourceGenerate(
					module,
					worldParameters, difficultyParameters,
					specification,
					customValues,
                    null
				)
			);
		}
		
		/// <summary>
		/// Overload that builds the user specification from the world composition.
		/// </summary>
		public void PrepareGame(
			GameModule module, 
			WorldParameters worldParameters, DifficultyParameters difficultyParameters,
			List<KeyValuePair<string,int>> customValues
		) {
			WorldStartupParameters.Stage(
				new WorldStartupParameters.WorldSourceGenerate(
					module,
					worldParameters, difficultyParameters,
					new WGUserSpecification(worldParameters.composition),
					customValues,
                    null
				)
			);
		}
		
		public WGComposition tutorialComposition;
		public WGComposition demoComposition;
		
		/// <summary>
		/// The difficulty argument is never read; every demo uses default difficulty parameters.
		/// </summary>
		public void StartDemo(int difficulty) {
			var worldParameters = new WorldParameters() {
				aiCount = 1,
				composition = demoComposition,
				size = 256, 
				lane = DriveLaneSide.RIGHT_HANDED,
				techTree = true,
				regions = true
			};
			var difficultyParameters = new DifficultyParameters();

			PrepareGame(standardModule, worldParameters, difficultyParameters, null);

			StartGame();
		}
		
		public List<Tutorial> tutorials;
		
		/// <summary>
		/// Throws when tutorialIndex lies outside the tutorials list.
		/// </summary>
		public void StartTutorial(int tutorialIndex) {
			var tutorial = tutorials[tutorialIndex];
			var worldParameters = new WorldParameters {
				aiCount = tutorial.aiPlayerCount,
				composition = tutorialComposition,
				lane = DriveLaneSide.RIGHT_HANDED,
				regions = true,
				size = 256, 
				techTree = tutorial.techTreeEnabled,
				tutorial = tutorial
			};
			var difficultyParameters = new DifficultyParameters() {
                presetIndex = -1,
				dispatch = 1,
				infiniteMoney = true,
				pollutionIntensity = 1,
				pollutionFalloff = 1,
				prices = 1,
				terraforming = true,
				traffic = true,
				upkeep = 1
			};
			
			PrepareGame(standardModule, worldParameters, difficultyParameters, null);

			StartGame();
		}
		#endregion
		#region IngameMenu
		public SavegameUI savegameUi;
		
		public string worldSeed
		{
			get
			{
				// Shows "-" when no GameParametersManager exists, as in the main menu scene.
				if (ManagerBehaviour<GameParametersManager>.instance == null)
				{
					return "-";
				}

				return ManagerBehaviour<GameParametersManager>.instance.world.seed.ToString();
			}
		}
		
		public EasyDialog dialog;
		public GameObject saveGameDialog;
        public InputButton deletePlayerPrefsButton;

		private void Update() {
			// Only outside a game; the confirmed action wipes every PlayerPrefs key, including
			// saved options.
			if (InputManager.GetButtonDown(deletePlayerPrefsButton) && !isIngame) {
				dialog.Open("Delete All Player Prefs", "Are you sure you want to delete all player prefs?", "Delete", "Cancel",
					() => {
						PlayerPrefs.DeleteAll();
					}, null);
			}
		}

		public bool demo => versionObject.demo;
		public bool isNotDemo => !demo;

		public bool canSaveGame => isIngame
		                           && (!TutorialManager.instance
		                               || !TutorialManager.instance.isTutorialActive);

		public bool hasAnySavegame => SavegameStorage.GetAllSavegamePaths().Length != 0;

		/// <summary>
		/// Reads the demo flag from GameVersion directly, which gives the same answer as the demo
		/// property.
		/// </summary>
		public bool canContinueLastGame => hasAnySavegame && !isIngame && !GameVersion.Get().demo;

		/// <summary>
		/// Shares its steps with ReturnToMainMenuImmediately but waits for the music fade first.
		/// </summary>
		IEnumerator ReturntoMainMenuAsync(Action<MainMenu> executeOnMainMenuLoaded = null) {
			// First, if we are loading "back" from a game, we want to make sure that everything
			// is unpaused.
			Time.timeScale = 1;

			// The only way we are coming back from the game is a savegame load, hence
			// we make sure that once we load the scene again, we proceed with loading that savegame..
			returnedFromGame = true;

			// If something else wants to execute some behavior once we start the main menu,
			// we need to make sure that we assign it right before we load the main menu.
			MainMenu.executeOnMainMenuLoaded = executeOnMainMenuLoaded;

			ManagerBehaviour<MusicSoundManager>.instance.Fadeout();
			yield return new WaitForSecondsRealtime(ManagerBehaviour<MusicSoundManager>.instance.fadeOutTime);

			// The instance is destroyed before the load because the scene brings a new MainMenu;
			// marking it DontDestroyOnLoad would otherwise leave two.
			Destroy(gameObject);

			if (InputManager.instance) {
				// Releases any input lock held by the game scene, since locked input would block
				// the Escape handler in the menu.
				InputManager.instance.ForceUnlock();
			}

			SceneManager.LoadScene(mainMenuSceneName);
		}

		public void ReturnToMainMenu(Action<MainMenu> executeOnMainMenuLoaded) {
			var dialogConfig = this.dialogs.exitToMainMenu;
			dialog.Open(dialogConfig.title, dialogConfig.body, dialogConfig.option1, dialogConfig.option2,
				() => {
					StartCoroutine(ReturntoMainMenuAsync(executeOnMainMenuLoaded));
				}, () => { });
		}

		public void ReturnToMainMenu() {
			ReturnToMainMenu(null);
		}

		public void ReturnToMainMenuImmediately(Action<MainMenu> executeOnMainMenuLoaded = null) {
			// If something else wants to execute some behavior once we start the main menu,
			// we need to make sure that we assign it right before we load the main menu.
			MainMenu.executeOnMainMenuLoaded = executeOnMainMenuLoaded;
			
			// First, if we are loading "back" from a game, we want to make sure that everything
			// is unpaused.
			Time.timeScale = 1;

			// The only way we are coming back from the game is a savegame load, hence
			// we make sure that once we load the scene again, we proceed with loading that savegame..
			returnedFromGame = true;
			
			// We are skipping the proper restore of music volume here
			// because its just too complicated to time this with the sequence of these instructions.
			// It doesn't really matter for now, since the user will most likely
			// return to the main menu from in-game, not in the tutorial, which is the
			// only case here.
			Destroy(gameObject);

			if (InputManager.instance) {
				InputManager.instance.ForceUnlock();
			}
			
			SceneManager.LoadScene(mainMenuSceneName);
		}

		public void LoadGameModule(GameModule module) {
			StartCoroutine(LoadGameModuleAsync(module));
		}

		public void LoadGameModule(GameModule module, Action onLoadedAction) {
			StartCoroutine(LoadGameModuleAsync(module, onLoadedAction));
		}

		IEnumerator LoadGameModuleAsync(GameModule module, Action onLoadedAction = null) {
			// Returns silently, with no overlay, when the repository refuses the module.
			if (!GameModuleRepository.instance.CanSetModule(module)) {
				yield break;
			}

			var stopwatch = Stopwatch.StartNew();
			
			moduleLoadingName.text = module.displayName;
			moduleLoadingOverlay.gameObject.SetActive(true);
			// Two end-of-frame waits let the overlay actually render before the blocking SetModule
			// call.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			GameOptions.gameModule = module.id;
			GameModuleRepository.instance.SetModule(module);

			stopwatch.Stop();

			// Keeps the overlay up for at least 1 second overall: after 0.3 s of loading it waits
			// another 0.7 s, and after 1.5 s it waits 0.
			var dWaitTime = Mathf.Max(0, 1 - (float) stopwatch.Elapsed.TotalSeconds);
			if (dWaitTime > 0) {
				yield return new WaitForSecondsRealtime(dWaitTime);
			}

			moduleLoadingOverlay.SetActive(false);
			// The callback runs before the loaded event is dispatched.
			onLoadedAction?.Invoke();
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameModuleLoadedEvent(module));
		}
		
		private GameVersion versionObject => GameVersion.Get();
		public bool areModsEnabled => ModLoader.instance?.hasEnabledMods ?? false;
		public bool showModsEnabled => showModsEnabledText && areModsEnabled && isIngame;
		public bool showModsEnabledText;
		
		public void Exit() {
			var dialogConfig = isIngame ? this.dialogs.exitToDesktopInGame : this.dialogs.exitToDesktop;
			dialog.Open(dialogConfig.title,
				dialogConfig.body,
				dialogConfig.option1, dialogConfig.option2,
				() => {
					// Inside the editor, confirming quit does nothing so the editor process keeps
					// running.
					if (!Application.isEditor) {
						ForceQuitServices();
						ForceQuit();
					}
				},  () => { });
		}

		void OnApplicationQuit() {
			if (!Application.isEditor) {
				ForceQuit();
			}
		}

		void ForceQuit() {
			// Kills the process outright, skipping Unity's normal shutdown; OnApplicationQuit ends
			// here too outside the editor.
			PlayerPrefs.Save();
			Process.GetCurrentProcess().Kill();
		}

		void ForceQuitServices() {
		}

		public void LoadLatestSave()
		{
			this.savegameUi.LoadLatestSavegame();
		}

		public bool owns2130 => DlcManager.CanLoadGameModule(this.module2130);
		public string dlc2130StoreUrl => "https://www.gog.com/game/rise_of_industry_2130";

		public bool isDefaultModule => GameModuleRepository.instance.currentModule == GameModuleRepository.instance.defaultModule;
		#endregion

		public void NavigateTo(ViewId viewId) {
			if (!mainNavigation) {
				throw new InvalidOperationException("The property " + "mainNavigation" + " was not set in the " + name + " (" +
				                                    GetType() + " script) inspector.");

			}
			// The enum value is used directly as an index into the menu, so the ViewId numbers
			// have to match the menu order set in the inspector.
			int index = (int) viewId;
			if (index < 0 || index >= mainNavigation.menu.Length)
				throw new ArgumentOutOfRangeException("viewId");
			mainNavigation.Select(index);
		}

		public enum ViewId {
			GAME_MODES = 0,
			MOD_MANAGER = 5,
		}
	}
}

// The scenes of the game, built in code as the engine would load them from the game's scene files: one builder per
// scene that the game loads by name, each making the objects and components that the game's code finds there.
// "Bootstrap" is the first scene (build index 0): GameBootstrapper loads "Intro" or "MainMenu" from it.
using System.Collections.Generic;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host {
  public static partial class HostScenes {
    public const string FirstScene = "Bootstrap";

    /// <summary>
    /// The player's start: makes the assets, registers a builder per scene (the first scene first), creates the
    /// default ECS world and loads the first scene, which comes up in the next frame.
    /// </summary>
    public static void Start() {
      HostAssets.Register();
      SceneManager.RegisterScene(FirstScene, BuildBootstrap);
      SceneManager.RegisterScene("Intro", BuildIntro);
      SceneManager.RegisterScene("MainMenu", BuildMainMenu);
      SceneManager.RegisterScene("game", BuildGame);
      Unity.Entities.World.Initialize();
      SceneManager.LoadScene(FirstScene);
    }

    private static void BuildBootstrap() {
      Add<GameBootstrapper>("GameBootstrapper");

      // CodeLoader, AssetLoader and ContentLoader require the ModLoader on their object.
      ModLoader modLoader = Add<ModLoader>("ModLoader");
      // The game's own data comes ahead of every mod at every start: the content folder (Base) loads before the player's
      // mods, also those that the mod manager's saved order doesn't know yet (-1) and those it put before Base.
      PlayerPrefs.SetInt("ModOrder_Base", -2);
      Add<CodeLoader>(modLoader.gameObject);
      SerializedData.Set(Add<AssetLoader>(modLoader.gameObject), "_assetManifests", new List<AssetManifest> { HostAssets.baseAssets });
      Add<ContentLoader>(modLoader.gameObject);
      // Content objects (buildings, vehicles...) are made under this inactive folder, out of play.
      GameObject prefabs = Child("Prefabs", modLoader.transform, false);
      modLoader.prefabsFolder = prefabs.transform;

      GameModuleRepository repository = Add<GameModuleRepository>("GameModuleRepository");
      repository.defaultModule = HostAssets.baseModule;
      SerializedData.Set(repository, "_modules", new List<GameModule> { HostAssets.baseModule, HostAssets.dlcModule });

      StoreClientActivator store = Add<StoreClientActivator>("StoreClientActivator");
      store.gogGalaxyManager = Prefab<GogGalaxyManager>("GogGalaxyManager");
      ErrorPopup(modLoader);
    }

    private static void BuildIntro() {
      IntroScene intro = Add<IntroScene>("Intro");
      intro.sceneToLoad = "MainMenu";
      intro.videoPlayer = Add<VideoPlayer>(intro.gameObject);
      intro.uiImage = Add<RawImage>(Child("Video", Add<Canvas>("Canvas").transform, true));
      // The player plays on awake. The intro clip is missing art: a blank clip that is over at once.
      intro.videoPlayer.Play();
    }

    private static void BuildMainMenu() {
      HostContent.Complete();
      // The menu's root survives into the game scene, where it serves as the pause menu.
      MainMenu menu = Add<MainMenu>("MainMenu");
      menu.mainMenuMainObject = menu.gameObject;
      menu.standardModule = HostAssets.baseModule;
      menu.module2130 = HostAssets.dlcModule;
      HostInput.Menu(menu);
      menu.dialogs = Add<MainMenuDialogConfig>(menu.gameObject);
      GameObject shown = Child("Menu", menu.transform, true);
      menu.mainMenuWrappedObject = shown;
      menu.mainNavigation = Add<NavigationMenuUI>(Child("Navigation", shown.transform, true));
      menu.saveGameDialog = Child("SaveGameDialog", shown.transform, false);
      menu.dialog = Dialog(shown.transform);
      // The savegame list, on the save dialog that the menu opens (in a game too, as the pause menu).
      menu.savegameUi = Add<SavegameUI>(menu.saveGameDialog);
      menu.savegameUi.dialog = menu.dialog;
      menu.savegameUi.dialogs = menu.dialogs;
      SaveNameField(menu);
      GameObject newGame = HostNewGame.Screens(shown.transform, menu.dialog);
      // The scenarios screen: the scenarios of the game database (the exported ones among them) to pick and play.
      GameObject scenarios = Child("ScenariosScreen", shown.transform, false);
      ScenarioLoadUIViewModel scenarioScreen = Add<ScenarioLoadUIViewModel>(scenarios);
      scenarioScreen.scenarioExporter = Add<ScenarioExporter>(scenarios);
      scenarioScreen.dialog = menu.dialog;
      scenarioScreen.scenarioTitle = Add<TextMeshProUGUI>(Child("Title", scenarios.transform, true));
      scenarioScreen.scenarioInfo = Add<TextMeshProUGUI>(Child("Info", scenarios.transform, true));
      scenarioScreen.optionalObjectiveCategory = GameData.instance.GetAsset<ScenarioCategory>("Optional");
      scenarioScreen.userScenarioCategory = GameData.instance.GetAsset<ScenarioCategory>("UserScenarios");
      scenarioScreen.eventsCategory = GameData.instance.GetAsset<ScenarioCategory>("Events");
      scenarioScreen.loadSaveComposition = HostAssets.baseModule.standardComposition;
      SerializedData.Set(scenarioScreen, "scenarioLocalizations", ScenarioTexts());
      SerializedData.Set(scenarioScreen, "generalLocalizations", HostWorldRules.Localizations());
      ScenariosScreen(scenarioScreen);
      // The tutorials the menu starts, on their own map.
      menu.tutorials = new List<Tutorial> { HostContent.tutorial };
      menu.tutorialComposition = HostContent.tutorialComposition;
      // The texts of the tutorials, of the modules' assistant campaigns and of the game database's assets, made with the
      // content, in the player's language (a language mod's keys); in the content's own language each stays as it is.
      SerializedData.Set(Add<TutorialLocalizationTable>(menu.gameObject), "_tutorials", menu.tutorials.ToArray());
      SerializedData.Set(Add<CampaignLocalizationTable>(menu.gameObject), "_campaigns", new List<CampaignConfig> { HostAssets.baseModule.assistantCampaign });
      Add<GameDataLocalizationTable>(menu.gameObject);
      menu.moduleLoadingOverlay = Child("ModuleLoadingOverlay", menu.transform, false);
      menu.moduleLoadingName = Add<TextMeshProUGUI>(Child("ModuleName", menu.moduleLoadingOverlay.transform, true));
      menu.loadingOverlayCanvas = Add<Canvas>("LoadingOverlay");
      menu.loadingOverlayCanvas.enabled = false;
      // The music plays on under the menu's root into the game. Missing art: one silent clip.
      MusicSoundManager music = Add<MusicSoundManager>(Child("Music", menu.transform, true));
      music.audioSource = Add<AudioSource>(music.gameObject);
      var playlist = ScriptableObject.CreateInstance<MusicPlaylist>();
      var clip = new AudioClip { name = "Silence" };
      SerializedData.Set(clip, "m_Length", 60f);
      playlist.musicClips = new[] { clip };
      music.musicPlaylist = new ThemedMusicPlaylist(playlist);

      Add<EventDispatcher>("EventDispatcher");
      // The update of the menu's data bindings (its lists), kept across scenes (the scene "game" puts its own in its place).
      Add<CustomUpdateManager>("CustomUpdateManager");
      SoundManager sound = Add<SoundManager>("SoundManager");
      sound.defaultSnapshot = new AudioMixerSnapshot();
      // One snapshot for the pause and one for each of the game's speed levels.
      sound.speedSnapshots = new[] { new AudioMixerSnapshot(), new AudioMixerSnapshot(), new AudioMixerSnapshot(), new AudioMixerSnapshot() };
      Add<GameOptionsInitializer>("GameOptionsInitializer");
      Add<GameModuleRepositoryLoader>("GameModuleRepositoryLoader");
      MenuScreens(menu, newGame, scenarios);
      BugReportForm(menu, shown.transform);
      MenuButtons(menu, newGame.GetComponentInChildren<NavigationMenuUI>(true));
    }

    private static EasyDialog Dialog(Transform parent) {
      EasyDialog dialog = Add<EasyDialog>(Child("Dialog", parent, false));
      dialog.headlineText = Add<TextMeshProUGUI>(Child("Headline", dialog.transform, true));
      dialog.messageText = Add<TextMeshProUGUI>(Child("Message", dialog.transform, true));
      // Its two buttons, each showing its text (the first: confirm; the second: cancel).
      dialog.option1GameObject = HostPanels.AddButton(dialog.transform, "Option1", dialog.OnOption1Clicked).gameObject;
      dialog.option1Text = Add<TextMeshProUGUI>(dialog.option1GameObject);
      dialog.option2GameObject = HostPanels.AddButton(dialog.transform, "Option2", dialog.OnOption2Clicked).gameObject;
      dialog.option2Text = Add<TextMeshProUGUI>(dialog.option2GameObject);
      return dialog;
    }

    /// <summary>A root object holding a T.</summary>
    private static T Add<T>(string name) where T : Component => Add<T>(new GameObject(name));

    internal static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    private static GameObject Child(string name, Transform parent, bool active) {
      var go = new GameObject(name);
      go.transform.SetParent(parent);
      go.SetActive(active);
      return go;
    }

    /// <summary>A prefab asset holding a T, for the game to instantiate.</summary>
    private static T Prefab<T>(string name) where T : Component {
      T component = Add<T>(name);
      Resources.Add("Prefabs/" + name, component.gameObject);
      return component;
    }
  }
}

// The main menu's screens, built in code as the menu scene holds them, each opened by a button of the menu's navigation
// (NavigationMenuUI, in the order of MainMenu.ViewId): the new game (GAME_MODES), the scenarios, the scenario editor's
// setup, the options with their pages and the key bindings, the savegames and the mod manager (MOD_MANAGER); the
// language popup of the first start; the theme manager that the options and seasons read; the texts of the menu's
// dialogs, options and key bindings, which the content's language gives (a localization table of the scene). In the
// scene "Bootstrap", the error popup that shows a broken mod's error.
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UI.DataBindings;
using UI.DataBindings.Variables;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host {
  public static partial class HostScenes {
    /// <summary>
    /// The values each choice of the options screen has (its labels come from the content's language); the other
    /// rows are sliders, on/off rows with the on/off values, or list what the game database holds.
    /// </summary>
    private static readonly Dictionary<string, int> OptionValueCounts = new Dictionary<string, int> {
      { "onOffOption", 2 }, { "aaOption", 3 }, { "anisoOption", 3 }, { "autosaveIntervalOption", 6 }, { "autosaveSlotsOption", 11 },
      { "fogOption", 3 }, { "fullscreenOption", 3 }, { "helpTypeOption", 3 }, { "shadowDistanceOption", 6 }, { "shadowFilteringOption", 3 },
      { "shadowQualityOption", 4 }, { "sharpenOption", 4 }, { "tiltShiftDistanceOption", 3 }, { "tiltShiftStrengthOption", 4 },
      { "transportPriorityOption", 6 }
    };

    /// <summary>
    /// The objective to make a product, which the scenario editor offers beside the company value and exported scenarios
    /// name (no model): in the game database before the mods are read.
    /// </summary>
    public static IEnumerable<ScriptableObject> ScenarioAssets() {
      var products = HostAssets.Create<ScenarioCategory>("Products");
      products.categoryName = "Products";
      products.categoryGroupName = "objectiveCategories";
      products.uiDescriptionFormat = "Make {1:N0} {0}";
      products.uiStatusFormat = "{0}: {1:N0} of {2:N0}";
      products.objectiveMeasure = "units";
      var productObjective = HostAssets.Create<ScenarioProductObjective>("ProductObjective");
      productObjective.category = products;
      productObjective.maxScoreReward = 1000;
      return new ScriptableObject[] { products, productObjective };
    }

    /// <summary>What the scenario editor's setup screen offers beside the new game's options (no content models).</summary>
    public static void ScenarioEditorAssets() {
      NewGameOptionList list = HostNewGame.options;
      var scenario = HostContent.Register(HostAssets.Create<NewGameOptionTag>("Scenario"));
      HostContent.Register(HostAssets.Create<GameMode>("ScenarioCreate"));
      list.scenarioName = HostNewGame.Option(HostAssets.Create<NewGameOptionString>("ScenarioName"), "Name", scenario);
      list.scenarioId = HostNewGame.Option(HostAssets.Create<ScenarioOptionId>("ScenarioId"), "Id", scenario);
      list.scenarioDescription = HostNewGame.Option(HostAssets.Create<NewGameOptionStringArea>("ScenarioDescription"), "Description", scenario);
      ((NewGameOptionStringArea)list.scenarioDescription).maxLength = 500;
      var objectives = HostNewGame.Option(HostAssets.Create<ScenarioOptionObjectives>("Objectives"), "Objectives", scenario);
      objectives.viewModelPrefab = Expandable<ScenarioObjectivesListViewUI>("ObjectivesList");
      objectives.viewModelPrefab.moneyObjectiveCategory = GameData.instance.GetAsset<ScenarioCategory>("Money");
      objectives.viewModelPrefab.productCateogry = GameData.instance.GetAsset<ScenarioCategory>("Products");
      ObjectiveRows(objectives.viewModelPrefab);
      SerializedData.Set(objectives, "_buttonText", "Choose");
      list.objectives = objectives;
      var events = HostNewGame.Option(HostAssets.Create<ScenarioOptionEvents>("Events"), "Events", scenario);
      events.viewModelPrefab = Expandable<ScenarioEventsListViewUI>("EventsList");
      events.viewModelPrefab.eventDifficultyOption = list.eventDifficulty;
      EventRows(events.viewModelPrefab);
      SerializedData.Set(events, "_buttonText", "Choose");
      list.events = events;
      var buildings = HostNewGame.Option(HostAssets.Create<ScenarioOptionBuildings>("Buildings"), "Restricted buildings", scenario);
      buildings.viewModelPrefab = Expandable<ValueMaskListViewUIBuildings>("BuildingsList");
      BuildingRows(buildings.viewModelPrefab);
      SerializedData.Set(buildings, "_buttonText", "Choose");
      list.buildings = buildings;
      list.techTree = OnOff("TechTree", "Tech tree", scenario, 1);
      OnOff("bankruptcy", "Bankruptcy", scenario, 1);
      OnOff("demolishing", "Demolishing", scenario, 1);
      OnOff("loans", "Loans", scenario, 1);
    }

    /// <summary>The menu's screens and the buttons that open them, under the menu that BuildMainMenu made.</summary>
    private static void MenuScreens(MainMenu menu, GameObject newGame, GameObject scenarios) {
      Transform shown = menu.mainMenuWrappedObject.transform;
      // The theme that the options and the seasons read: the module's, else the player's choice.
      ThemeManager themes = Add<ThemeManager>(Child("ThemeManager", null, false));
      themes.colorRemapManager = Add<UIColorRemapManager>(themes.gameObject);
      themes.gameObject.SetActive(true);

      // The texts of these screens, in the content's language.
      GeneralLocalizations general = HostWorldRules.Localizations();
      var keybindingTexts = HostAssets.Create<KeybindingsLocalizations>("Keybindings");

      GameObject options = Child("OptionsScreen", shown, false);
      var config = Add<GameOptionsUIConfig>(options);
      foreach (var field in typeof(GameOptionsUIConfig).GetFields().Where(f => f.FieldType == typeof(GameOptionsUIConfig.OptionUIConfig))) {
        OptionValueCounts.TryGetValue(field.Name, out int values);
        field.SetValue(config, new GameOptionsUIConfig.OptionUIConfig { name = "", description = "", values = new string[values] });
      }
      var rows = new[] {
        Row(OptionsUI.OptionType.Enum, Resources.Load<GameObject>("HostPrefabs/EnumOption")),
        Row(OptionsUI.OptionType.Action, Resources.Load<GameObject>("HostPrefabs/ActionOption")),
        Row(OptionsUI.OptionType.Percentage, SliderRow<PercentageOptionUI>("PercentageOption").gameObject),
        Row(OptionsUI.OptionType.DynamicPercentage, SliderRow<DynamicPercentageOptionUI>("DynamicPercentageOption").gameObject)
      };
      var pages = new List<GameObject>();
      foreach (GameOptionsUI.OptionCategory category in Enum.GetValues(typeof(GameOptionsUI.OptionCategory))) {
        GameObject page = Child(category.ToString(), options.transform, false);
        GameOptionsUI ui = Add<GameOptionsUI>(page);
        ui.optionsType = "Options";
        ui.category = category;
        ui.config = config;
        ui.easyDialog = menu.dialog;
        ui.generalLocalizations = general;
        ui.prefabs = rows;
        ui.optionParent = page.transform;
        // The page's Apply stores and applies its values; its Default resets them.
        HostPanels.AddButton(page.transform, "Apply", ui.SyncUIToLogic);
        HostPanels.AddButton(page.transform, "Default", ui.SetDefault);
        pages.Add(page);
      }
      // Ctrl+D on the options screen resets the graphics page.
      Add<MainMenuHoykeys>(options).gameOptionsUi = pages[(int)GameOptionsUI.OptionCategory.Graphics].GetComponent<GameOptionsUI>();
      pages.Add(Keybindings(options.transform, menu.dialog, general, keybindingTexts));
      // The options' own tabs, one page at a time, the first when the screen opens.
      NavigationMenuUI tabs = Add<NavigationMenuUI>(Child("Tabs", options.transform, true));
      tabs.selectedOnEnable = 0;
      tabs.menu = pages.Select(p => new NavigationMenuUI.MenuEntry { content = new[] { p } }).ToArray();
      EntryButtons(tabs);

      ScenarioEditorGenerationOptions editor = ScenarioEditor(shown, menu.dialog, general);
      GameObject mods = Child("ModManager", shown, false);
      Add<ModManagerViewModel>(mods)._mainNavigation = menu.mainNavigation;
      ModManager(mods.GetComponent<ModManagerViewModel>());
      // The menu's buttons, in the order of MainMenu.ViewId.
      menu.mainNavigation.menu = new[] {
        Entry(newGame, true), Entry(scenarios, true), Entry(editor.gameObject, true), Entry(options, false),
        Entry(menu.saveGameDialog, false), Entry(mods, true)
      };
      LanguagePopup(shown);

      var table = Add<UnityObjectLocalizationTable>(menu.gameObject);
      table.objects = new List<Object> { menu.dialogs, config, general, keybindingTexts, editor, ScenarioTexts() };
      table.InitializeTable();
    }

    private static NavigationMenuUI.MenuEntry Entry(GameObject screen, bool onlyInMainMenu) =>
      new NavigationMenuUI.MenuEntry { content = new[] { screen }, onlyInMainMenu = onlyInMainMenu };

    /// <summary>
    /// The menu's own buttons: Continue (shown while there is a save to continue), a button per tutorial and, in a game
    /// (the pause menu), Resume and Main menu; Quit, which asks first. The buttons of the navigation's entries; the
    /// menu's Escape, which closes the dialog, then goes back to the new-game screen and its career tab, then asks to quit.
    /// </summary>
    private static void MenuButtons(MainMenu menu, NavigationMenuUI newGameTabs) {
      // The menu's state, which the buttons read while the menu is shown (in a game, once it is shown again, through the
      // scene's CustomUpdateManager).
      Transform shown = menu.mainMenuWrappedObject.transform;
      DataBinding binding = HostPanels.Bind<MainMenu>(shown.gameObject);
      shown.GetComponent<DataBindingGameObjectRoot>().context = menu.gameObject;
      HostPanels.Shown<MainMenu>(binding, "canContinueLastGame", HostPanels.AddButton(shown, "Continue", menu.LoadLatestSave).gameObject);
      GameObject tutorials = Child("Tutorials", shown, true);
      for (int i = 0; i < menu.tutorials.Count; i++) {
        GameObject tutorial = Child(menu.tutorials[i].name, tutorials.transform, true);
        HostPanels.Click(tutorial, binding, "StartTutorial", Index(tutorial, i), "value");
      }
      HostPanels.Shown<MainMenu>(binding, "isIngame", tutorials).switchEnableDisable = true;
      GameObject paused = Child("PauseMenu", shown, true);
      HostPanels.AddButton(paused.transform, "Resume", menu.Hide);
      HostPanels.AddButton(paused.transform, "MainMenu", menu.ReturnToMainMenu);
      HostPanels.Shown<MainMenu>(binding, "isIngame", paused);
      HostPanels.AddButton(shown, "Quit", menu.Exit);

      // The menu opens on the new-game screen, where the mod manager's Back returns.
      menu.mainNavigation.selectedOnEnable = (int)MainMenu.ViewId.GAME_MODES;
      EntryButtons(menu.mainNavigation);
      MainMenuEscHandler escape = Add<MainMenuEscHandler>(menu.gameObject);
      SerializedData.Set(escape, "mainMenuNavigator", menu.mainNavigation);
      SerializedData.Set(escape, "gameScreenNavigator", newGameTabs);
    }

    /// <summary>
    /// The buttons of a navigation's entries, under it and named after the entry's screen: the one shown while the entry
    /// is not selected (inactive) and the one shown while it is (active, "Selected"); a click on either selects it.
    /// </summary>
    internal static void EntryButtons(NavigationMenuUI navigation) {
      DataBinding binding = HostPanels.Bind<NavigationMenuUI>(navigation.gameObject);
      for (int i = 0; i < navigation.menu.Length; i++) {
        NavigationMenuUI.MenuEntry entry = navigation.menu[i];
        entry.inactive = Child(entry.content[0].name, navigation.transform, true);
        entry.active = Child(entry.content[0].name + "Selected", navigation.transform, false);
        foreach (GameObject button in new[] { entry.inactive, entry.active })
          HostPanels.Click(button, binding, "Select", Index(button, i), "value");
      }
    }

    /// <summary>The index that a button passes to the method it calls (a variable of the scene).</summary>
    private static DataBindingIntVariable Index(GameObject button, int index) {
      DataBindingIntVariable variable = Add<DataBindingIntVariable>(button);
      variable.value = index;
      return variable;
    }

    /// <summary>The key bindings: a header per button category and a row per button with its two keys.</summary>
    private static GameObject Keybindings(Transform options, EasyDialog dialog, GeneralLocalizations general, KeybindingsLocalizations texts) {
      GameObject page = Child("Keybindings", options, false);
      var ui = Add<KeybindingsOptionsUI>(page);
      ui.optionsType = "Keybindings";
      ui.easyDialog = dialog;
      ui.generalLocalizations = general;
      ui.localizations = texts;
      ui.optionParent = ui.categoriesParent = page.transform;
      ui.keyBindingPopup = Child("PressAKey", page.transform, false);
      // The popup's Cancel gives up the key awaited; the page's Apply asks, then saves the bindings; Default asks, then
      // restores the default keys.
      HostPanels.AddButton(ui.keyBindingPopup.transform, "Cancel", ui.Cancel);
      HostPanels.AddButton(page.transform, "Apply", ui.Apply);
      HostPanels.AddButton(page.transform, "Default", ui.SetDefault);
      // A row: its label and its two key buttons, each showing its key; a click awaits the key to bind there.
      var row = HostNewGame.Prefab<KeybindingOptionUI>("KeybindingOption", "Label");
      row.buttonTexts = new TMP_Text[] { HostNewGame.Text("Key1", row.transform), HostNewGame.Text("Key2", row.transform) };
      DataBinding rowBinding = HostPanels.Bind<KeybindingOptionUI>(row.gameObject);
      for (int key = 0; key < 2; key++)
        HostPanels.Click(row.buttonTexts[key].gameObject, rowBinding, "StartRebind", Index(row.buttonTexts[key].gameObject, key), "value");
      ui.prefabs = new[] { Row(OptionsUI.OptionType.Keybinding, row.gameObject) };
      ui.categoryPrefab = HostNewGame.Prefab<KeyBindingCategoryView>("KeybindingCategory", null);
      ui.categoryPrefab.name = HostNewGame.Text("Name", ui.categoryPrefab.transform);
      return page;
    }

    /// <summary>The scenario editor's setup screen: the scenario's name, id and objectives, then the world and difficulty.</summary>
    private static ScenarioEditorGenerationOptions ScenarioEditor(Transform shown, EasyDialog dialog, GeneralLocalizations general) {
      GameObject screen = Child("ScenarioEditor", shown, false);
      var options = Add<ScenarioOptionsUI>(screen);
      options.optionsType = "ScenarioEditor";
      options.gameMode = options.scenarioGameMode = GameData.instance.GetAsset<GameMode>("ScenarioCreate");
      NewGameOptionTag world = GameData.instance.GetAsset<NewGameOptionTag>("World");
      options.tagGroups = new[] { "Scenario", "World", "Difficulty" }
        .Select(tag => new ConfigurableOptionsUI.TagGroup { name = tag, tag = GameData.instance.GetAsset<NewGameOptionTag>(tag) }).ToArray();
      options.optionParent = Child("Options", screen.transform, true).transform;
      options.expandablesParent = Child("Expandables", screen.transform, true).transform;
      options.activeActionsToggleGroup = Add<ToggleGroup>(screen);
      // Its option pages' buttons: Scenario, then World, then Difficulty.
      HostPanels.AddButton(screen.transform, "PreviousCategory", options.PreviousCategory);
      HostPanels.AddButton(screen.transform, "NextCategory", options.NextCategory);
      var description = Add<ScenarioOptionDescription>(Child("Description", screen.transform, true));
      description.headline = HostNewGame.Text("Headline", description.transform);
      description.description = HostNewGame.Text("Text", description.transform);
      options.descriptionController = description;
      var text = HostNewGame.Prefab<StringOptionUI>("StringOption", "Label");
      text.field = Add<TMP_InputField>(Child("Field", text.transform, true));
      var area = HostNewGame.Prefab<StringOptionUI>("StringAreaOption", "Label");
      area.field = Add<TMP_InputField>(Child("Field", area.transform, true));
      options.prefabs = new[] {
        Row(OptionsUI.OptionType.Enum, Resources.Load<GameObject>("HostPrefabs/EnumOption")),
        Row(OptionsUI.OptionType.DifficultyEnum, Resources.Load<GameObject>("HostPrefabs/DifficultyOption")),
        Row(OptionsUI.OptionType.Seed, Resources.Load<GameObject>("HostPrefabs/SeedOption")),
        Row(OptionsUI.OptionType.Action, Resources.Load<GameObject>("HostPrefabs/ActionOption")),
        Row(OptionsUI.OptionType.String, text.gameObject), Row(OptionsUI.OptionType.StringArea, area.gameObject)
      };
      var editor = Add<ScenarioEditorGenerationOptions>(screen);
      editor.terrainTag = world;
      editor.scenarioExporter = Add<ScenarioExporter>(screen);
      editor.productObjectivePrefab = GameData.instance.GetAsset<ScenarioProductObjective>("ProductObjective");
      editor.timeConstraintPrefab = GameData.instance.GetAsset<ScenarioTimeConstraint>("TimeConstraint");
      editor.moneyObjectivePrefab = GameData.instance.GetAsset<ScenarioProfitObjective>("ProfitObjective");
      editor.easyDialog = dialog;
      editor.generalLocalizations = general;
      SerializedData.Set(editor, "_optionsUi", options);
      SerializedData.Set(editor, "_options", HostNewGame.options);
      ScenarioEditorButtons(editor);
      return editor;
    }

    /// <summary>The popup of the first start: a button per language that the content and the mods give.</summary>
    private static void LanguagePopup(Transform shown) {
      var controller = Add<LanguageSelectionPopup>(Child("LanguageSelection", shown, true));
      controller.popup = Child("Popup", controller.transform, false);
      foreach (Language language in GameData.instance.GetAssets<Language>()) {
        GameObject button = Child(language.displayName, controller.popup.transform, true);
        Add<Button>(button);
        var choice = Add<LanguageSelectionButtonViewModel>(button);
        choice.language = language;
        HostNewGame.Text("Name", button.transform).text = language.displayName;
        choice.normalStateEnabledUi = Child("Normal", button.transform, true).transform;
        choice.selectedStateEnabledUi = Child("Selected", button.transform, false).transform;
      }
      var languages = Add<LanguageSelectionViewModel>(controller.popup);
      languages.languagePopup = controller;
      languages.defaultLanguage = GameData.instance.GetAssets<Language>().FirstOrDefault(l => l.keycode == I18n.DEFAULT_LANGUAGE_KEYCODE);
      // OK applies the language picked and closes the popup.
      HostPanels.AddButton(controller.popup.transform, "OK", languages.ConfirmSelection);
    }

    /// <summary>The popup of the scene "Bootstrap" that shows the error of a mod that failed to load.</summary>
    private static void ErrorPopup(ModLoader modLoader) {
      var popup = Add<ErrorPopupViewModel>(Child("ErrorPopup", null, false));
      popup.modLoader = modLoader;
      // Its one button quits.
      HostPanels.AddButton(popup.transform, "Exit", popup.Exit);
      popup.gameObject.SetActive(true);
    }

    private static bool s_ErrorShown;

    /// <summary>What the error popup shows once it is up (the host prints what the screen shows).</summary>
    public static void ShowErrorPopup() {
      var popup = Object.FindObjectOfType<ErrorPopupViewModel>();
      if (s_ErrorShown == (popup && popup.visible)) return;
      s_ErrorShown = !s_ErrorShown;
      if (s_ErrorShown) Console.WriteLine($"[screen] error popup: the mod {popup.modName ?? "?"} ({popup.modPath}) could not be loaded: {popup.error}");
    }

    private static OptionsUI.OptionPrefab Row(OptionsUI.OptionType type, GameObject prefab) =>
      new OptionsUI.OptionPrefab { optionType = type, prefab = prefab.GetComponent<OptionUI>() };

    private static T SliderRow<T>(string name) where T : OptionUI {
      T row = HostNewGame.Prefab<T>(name, "Label");
      var slider = Add<FloatSlider>(HostNewGame.Node("Slider", row.transform, true));
      slider.valueText = HostNewGame.Text("Value", slider.transform);
      typeof(T).GetField("sliderUi").SetValue(row, slider);
      return row;
    }

    /// <summary>The panel an expandable option opens, kept inactive as a prefab until its option is opened.</summary>
    private static T Expandable<T>(string name) where T : Component => Add<T>(HostPanels.Content(name));

    private static WorldOptionBool OnOff(string id, string displayName, NewGameOptionTag tag, int initial) {
      var option = HostNewGame.Option(HostAssets.Create<WorldOptionBool>(id), displayName, tag);
      option.values = new[] { false, true };
      option.valueNames = new[] { "Off", "On" };
      option._initialValueIndex = initial;
      return option;
    }
  }
}

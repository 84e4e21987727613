// The main menu's new-game screens, built in code as the menu scene holds them: one per game mode (career, free play),
// each on its tab, the DifficultyScreenViewModel of its mode with its option list and the WorldOptionsUI that makes a
// row per option, and the option assets of the base game (map size,
// seed, AI players, rivers, coasts, lakes, terrain, resources, starting loan, prices...) with the values the player
// steps through. A player's choice is made the way the player makes it: by stepping an option's row to a value
// shown on screen, or typing the seed; then the screen's Play button starts the game.
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostNewGame {
    /// <summary>The option of the screen each command-line choice sets, by the option's id (its asset name).</summary>
    public static readonly Dictionary<string, string> Choices = new Dictionary<string, string> {
      { "size", "MapSize" }, { "ai", "AiNumber" }, { "rivers", "Rivers" }, { "coasts", "CoastAmount" }, { "lakes", "Lakes" },
      { "terrain", "TerrainFlatness" }, { "resources", "ResourceAmounts" }, { "frequency", "ResourceFrequency" },
      { "loan", "StartingLoan" }, { "prices", "prices" }, { "upkeep", "upkeep" }, { "traffic", "Traffic" },
      { "towns", "SettlementNames" }, { "companies", "AiNames" }, { "assistant", "Assistant" }
    };

    private static NewGameOptionList s_List;

    /// <summary>The option list of the new-game screens (the scenario editor's setup adds its own options to it).</summary>
    public static NewGameOptionList options => s_List;
    private static NewGameOptionTag s_World, s_Difficulty;
    private static GameMode s_Career, s_FreePlay;

    /// <summary>The option assets, registered in the game database once the content folder is read.</summary>
    public static void Assets() {
      s_World = HostContent.Register(HostAssets.Create<NewGameOptionTag>("World"));
      s_Difficulty = HostContent.Register(HostAssets.Create<NewGameOptionTag>("Difficulty"));
      s_Career = HostContent.Register(HostAssets.Create<GameMode>("Career"));
      s_FreePlay = HostContent.Register(HostAssets.Create<GameMode>("FreePlay"));
      HostContent.Register(HostAssets.Create<Preset>("Custom")).displayName = "Custom";
      for (int count = 0; count <= 3; count++) {
        var generator = HostAssets.Create<AINumberGenerator>("AiPlayers" + count);
        generator.displayName = count.ToString();
        generator.uiOrder = count;
        generator.sizeMappings = new[] { 128, 256, 512 }.Select(size => new AINumberGenerator.AINumberSizeMapping { mapSize = size, aiCount = count }).ToArray();
        HostContent.Register(generator);
      }

      var list = s_List = ScriptableObject.CreateInstance<NewGameOptionList>();
      // World.
      list.roadOrientation = Indexable<WorldOptionInt, int>("RoadOrientation", "Drive on", s_World, 1, new[] { 0, 1 }, "Left", "Right");
      list.mapSize = Indexable<WorldOptionInt, int>("MapSize", "Map size", s_World, 1, new[] { 128, 256, 512 }, "128", "256", "512");
      list.seed = Option(HostAssets.Create<ScenarioOptionSeed>("Seed"), "Seed", s_World);
      ((ScenarioOptionSeed)list.seed).maxSeedLength = 20;
      list.aiNumber = Dynamic("AiNumber", "AI players", typeof(AINumberGenerator), 1);
      list.rivers = Indexable<WorldOptionInt, int>("Rivers", "Rivers", s_World, 1, new[] { 0, 1, 2, 3 }, "0", "1", "2", "3");
      list.coastAmount = Indexable<WorldOptionInt, int>("CoastAmount", "Coasts", s_World, 0, new[] { 0, 1, 2, 3, 4 }, "0", "1", "2", "3", "4");
      list.lakes = Indexable<WorldOptionFloat, float>("Lakes", "Lakes", s_World, 2, new[] { 0f, 0.5f, 1f, 2f }, "None", "Few", "Normal", "Many");
      list.terrainFlatness = Indexable<WorldOptionFloat, float>("TerrainFlatness", "Terrain", s_World, 1, new[] { 0.5f, 1f, 1.5f }, "Flat", "Normal", "Rough");
      list.resourceAmounts = Indexable<WorldOptionInt, int>("ResourceAmounts", "Resource amounts", s_World, 1, new[] { 0, 1, 2 }, "Low", "Normal", "High");
      list.staticBatching = Indexable<WorldOptionBool, bool>("StaticBatching", "Static batching", s_World, 0, new[] { false, true }, "Off", "On");
      list.settlementNames = Dynamic("SettlementNames", "Town names", typeof(SettlementNameList), 0);
      list.aiNames = Dynamic("AiNames", "Company names", typeof(AiPlayerNameList), 0);
      var heightmap = Option(HostAssets.Create<WorldOptionHeightmap>("Heightmap"), "Heightmap", s_World);
      heightmap.viewModelPrefab = Prefab<HeightmapSelectionViewModel>("HeightmapSelection");
      // The panel starts closed (its prefab inactive) and reads the map sizes it suggests from.
      heightmap.viewModelPrefab.gameObject.SetActive(false);
      heightmap.viewModelPrefab.mapSizeOption = (WorldOptionInt)list.mapSize;
      heightmap.viewModelPrefab.localizations = HostWorldRules.Localizations();
      // Its buttons that step through the heightmaps folder's files and its water level slider (the heights are a gray
      // level, 0 to 255).
      HostPanels.AddButton(heightmap.viewModelPrefab.transform, "PrevHeightmap", heightmap.viewModelPrefab.PrevHeightmap);
      HostPanels.AddButton(heightmap.viewModelPrefab.transform, "NextHeightmap", heightmap.viewModelPrefab.NextHeightmap);
      var water = Node("WaterLevel", heightmap.viewModelPrefab.transform, true).AddComponent<FloatSlider>();
      water.max = 255;
      water.stepSize = 1;
      water.value = 64;
      UnityEditor.Events.UnityEventTools.AddPersistentListener(water.OnValueChanged, heightmap.viewModelPrefab.SetWaterLevel);
      SerializedData.Set(heightmap, "_buttonText", "Choose");
      list.heightmap = heightmap;
      Indexable<WorldOptionInt, int>("preset", "Preset", s_World, 0, new[] { 0 }, "Custom");
      // Difficulty.
      list.startingLoan = Difficulty<DifficultyOptionFloat, float>("StartingLoan", "Starting loan", 2, new[] { 0f, 1f, 2f, 5f }, "None", "1M", "2M", "5M");
      // The game adds the prices option to 1 (a shop's price, a contract's reward, an event's fine): an offset, not a factor.
      list.prices = Difficulty<DifficultyOptionFloat, float>("prices", "Prices", 1, new[] { -0.25f, 0f, 0.25f }, "Low", "Normal", "High");
      list.upkeep = Difficulty<DifficultyOptionFloat, float>("upkeep", "Upkeep", 1, new[] { 0.75f, 1f, 1.25f }, "Low", "Normal", "High");
      list.dispatch = Difficulty<DifficultyOptionFloat, float>("dispatch", "Dispatch", 1, new[] { 0.75f, 1f, 1.25f }, "Low", "Normal", "High");
      list.resourceFrequency = Difficulty<DifficultyOptionInt, int>("ResourceFrequency", "Resource sites", 1, new[] { 0, 1, 2 }, "Many", "Normal", "Few");
      list.eventDifficulty = Difficulty<DifficultyOptionWorldEventDifficultyValue, WorldEventDifficultyValue>("EventDifficulty", "Events", 0,
        new[] { new WorldEventDifficultyValue { effect = 0, chanceModifier = 1f }, new WorldEventDifficultyValue { effect = 1, chanceModifier = 1.5f } }, "Normal", "Hard");
      list.infiniteResources = Difficulty<DifficultyOptionBool, bool>("InfiniteResources", "Infinite resources", 0, new[] { false, true }, "Off", "On");
      list.terraforming = Difficulty<DifficultyOptionBool, bool>("Terraforming", "Terraforming", 1, new[] { false, true }, "Off", "On");
      list.traffic = Difficulty<DifficultyOptionBool, bool>("Traffic", "Traffic", 1, new[] { false, true }, "Off", "On");
      list.easyChains = Difficulty<DifficultyOptionBool, bool>("EasyChains", "Easy chains", 0, new[] { false, true }, "Off", "On");
      list.pollutionIntensities = new NewGameOption[] {
        Difficulty<DifficultyOptionPollutionIntensity, PollutionIntensity>("Pollution", "Pollution", 1,
          new[] { new PollutionIntensity { intensity = 0.5f, falloff = 1f }, new PollutionIntensity { intensity = 1f, falloff = 1f } }, "Low", "Normal")
      };
      list.mapSizePollutionIntensity = Difficulty<DifficultyOptionFloat, float>("MapSizePollution", "Pollution per map size", 0, new[] { 1f, 1f, 1f }, "128", "256", "512");
      list.mapSizePollutionIntensity.hidden = true;
      // The assistant: a campaign that guides the player's first steps (the module's assistant campaign).
      list.assistant = Indexable<WorldOptionBool, bool>("Assistant", "Assistant", s_World, 0, new[] { false, true }, "Off", "On");
      // Options of the other screens (scenarios): not on this screen.
      foreach (var field in typeof(NewGameOptionList).GetFields().Where(f => f.FieldType == typeof(NewGameOption) && f.GetValue(list) == null))
        field.SetValue(list, HostAssets.Create<NewGameOption>(char.ToUpper(field.Name[0]) + field.Name.Substring(1)));
    }

    /// <summary>
    /// The new game's view (MainMenu.ViewId.GAME_MODES), under the menu and shown as it opens (the main navigation's first screen): a tab per
    /// game mode, career (the first) and free play, each the screen of its mode.
    /// </summary>
    public static GameObject Screens(Transform menu, EasyDialog dialog) {
      GameObject modes = Node("GameModes", menu, false);
      var rows = new[] {
        Row(OptionsUI.OptionType.Enum, EnumRow<EnumOptionUI>("EnumOption")),
        Row(OptionsUI.OptionType.DifficultyEnum, DifficultyRow()),
        Row(OptionsUI.OptionType.Seed, SeedRow()),
        Row(OptionsUI.OptionType.Action, ActionRow())
      };
      DifficultyScreenViewModel career = Screen(modes.transform, dialog, rows, DifficultyScreenViewModel.GameMode.CAREER, s_Career, "NewGame");
      DifficultyScreenViewModel freePlay = Screen(modes.transform, dialog, rows, DifficultyScreenViewModel.GameMode.FREEPLAY, s_FreePlay, "FreePlay");
      var tabs = Node("Tabs", modes.transform, true).AddComponent<NavigationMenuUI>();
      tabs.selectedOnEnable = 0;
      tabs.menu = new[] { career, freePlay }.Select(screen => new NavigationMenuUI.MenuEntry { content = new[] { screen.gameObject } }).ToArray();
      HostScenes.EntryButtons(tabs);
      return modes;
    }

    /// <summary>The screen of a game mode, closed until its tab is picked.</summary>
    private static DifficultyScreenViewModel Screen(Transform modes, EasyDialog dialog, OptionsUI.OptionPrefab[] rows, DifficultyScreenViewModel.GameMode mode,
      GameMode asset, string type) {
      GameObject go = Node(asset.name, modes, false);
      var options = go.AddComponent<WorldOptionsUI>();
      options.optionsType = type;
      options.gameMode = asset;
      options.tagGroups = new[] {
        new ConfigurableOptionsUI.TagGroup { name = "World", tag = s_World }, new ConfigurableOptionsUI.TagGroup { name = "Difficulty", tag = s_Difficulty }
      };
      options.optionParent = Node("Options", go.transform, true).transform;
      options.expandablesParent = Node("Expandables", go.transform, true).transform;
      options.activeActionsToggleGroup = go.AddComponent<ToggleGroup>();
      var description = Node("Description", go.transform, true).AddComponent<WorldOptionDescription>();
      description.headline = Text("Headline", description.transform);
      description.description = Text("Text", description.transform);
      options.descriptionController = description;
      options.prefabs = rows;
      var screen = go.AddComponent<DifficultyScreenViewModel>();
      screen.gameMode = mode;
      screen.dialog = dialog;
      screen.localizations = HostWorldRules.Localizations();
      SerializedData.Set(screen, "_optionsUi", options);
      SerializedData.Set(screen, "_options", s_List);
      // Its buttons: the option pages (World, then Difficulty) and Play.
      HostPanels.AddButton(go.transform, "PreviousCategory", options.PreviousCategory);
      HostPanels.AddButton(go.transform, "NextCategory", options.NextCategory);
      HostPanels.AddButton(go.transform, "Play", screen.Play);
      return screen;
    }

    /// <summary>
    /// The player's new game: presses the menu's new-game button and the tab of the game mode (career or free play), makes
    /// each choice on its page (an option id and the value as the screen shows it, stepped with the row's Next; or the
    /// seed), turning the pages with Next, and presses Play.
    /// </summary>
    public static void Play(string seed, bool freePlay, IEnumerable<KeyValuePair<string, string>> choices) {
      NavigationMenuUI navigation = MainMenu.instance.mainNavigation;
      GameObject modes = Press(navigation, (int)MainMenu.ViewId.GAME_MODES);
      GameObject screen = Press(modes.GetComponentInChildren<NavigationMenuUI>(), freePlay ? 1 : 0);
      var options = screen.GetComponent<WorldOptionsUI>();
      var left = choices.ToDictionary(c => GameData.instance.GetAsset<NewGameOption>(c.Key).displayName.ToUpper(), c => c.Value);
      while (true) {
        foreach (EnumOptionUI row in options.optionParent.GetComponentsInChildren<EnumOptionUI>().Where(r => left.ContainsKey(r.label.text))) {
          EnumSelectionControl control = row.selectionControl;
          for (int i = 0; i < control.enumValues.Length && control.valueText.text != left[row.label.text]; i++) Press(control.transform, "Next");
          if (control.valueText.text != left[row.label.text])
            throw new ArgumentException($"{row.label.text} has no value {left[row.label.text]} (it has {string.Join(", ", control.enumValues)}).");
          left.Remove(row.label.text);
        }
        StringOptionUI seedRow = options.optionParent.GetComponentsInChildren<StringOptionUI>().SingleOrDefault();
        if (seed != null && seedRow != null) seedRow.field.text = seed;
        if (!options.hasNextCategory) break;
        Press(screen.transform, "NextCategory");
      }
      if (left.Count > 0) throw new ArgumentException($"The new-game screen has no option {left.Keys.First()}.");
      Press(screen.transform, "Play");
    }

    /// <summary>Clicks the shown button of a navigation's entry (its button once selected) and gives the entry's screen.</summary>
    private static GameObject Press(NavigationMenuUI navigation, int entry) {
      NavigationMenuUI.MenuEntry pressed = navigation.menu[entry];
      Press(navigation.transform, (pressed.inactive.activeSelf ? pressed.inactive : pressed.active).name);
      return pressed.content.Single();
    }

    /// <summary>Clicks the shown button of that name under the object.</summary>
    internal static void Press(Transform under, string name) =>
      under.GetComponentsInChildren<Button>().Single(b => b.name == name).onClick.Invoke();

    internal static T Option<T>(T option, string displayName, NewGameOptionTag tag) where T : NewGameOption {
      option.displayName = displayName;
      option.tags = new[] { tag };
      option.uiOrdering = s_Order++;
      return HostContent.Register(option);
    }

    private static int s_Order;

    private static TOption Indexable<TOption, TValue>(string id, string displayName, NewGameOptionTag tag, int initial, TValue[] values, params string[] names)
      where TOption : NewGameOptionIndexable<TValue> {
      var option = Option(HostAssets.Create<TOption>(id), displayName, tag);
      option.values = values;
      option.valueNames = names;
      option._initialValueIndex = initial;
      return option;
    }

    private static TOption Difficulty<TOption, TValue>(string id, string displayName, int initial, TValue[] values, params string[] names)
      where TOption : DifficultyOption<TValue> {
      var option = Option(HostAssets.Create<TOption>(id), displayName, s_Difficulty);
      option.values = values;
      option.valueNames = names;
      option._initialValueIndex = initial;
      return option;
    }

    /// <summary>An option whose values are the game database's assets of a type, ordered by their uiOrder.</summary>
    private static DynamicWorldOption Dynamic(string id, string displayName, Type type, int initial) {
      var option = Option(HostAssets.Create<DynamicWorldOption>(id), displayName, s_World);
      option.typeFullName = type.FullName;
      option.nameField = "displayName";
      option.uiOrderField = "uiOrder";
      option._initialValueIndex = initial;
      return option;
    }

    private static OptionsUI.OptionPrefab Row(OptionsUI.OptionType type, OptionUI prefab) =>
      new OptionsUI.OptionPrefab { optionType = type, prefab = prefab };

    /// <summary>An option row that steps through values: its label, the value shown and the control that steps.</summary>
    private static T EnumRow<T>(string name) where T : EnumOptionUI {
      var go = new GameObject(name, typeof(RectTransform));
      var row = go.AddComponent<T>();
      row.label = Text("Label", go.transform);
      row.selectionControl = Node("Selection", go.transform, true).AddComponent<EnumSelectionControl>();
      row.selectionControl.valueText = Text("Value", row.selectionControl.transform);
      row.dotsTransform = Node("Dots", go.transform, true).transform;
      row.selectionControl.dotsParent = row.dotsTransform;
      HostPanels.AddButton(row.selectionControl.transform, "Previous", row.selectionControl.Previous);
      HostPanels.AddButton(row.selectionControl.transform, "Next", row.selectionControl.Next);
      Resources.Add("HostPrefabs/" + name, go);
      return row;
    }

    private static EnumOptionUI DifficultyRow() {
      var row = EnumRow<DifficultyEnumOptionUI>("DifficultyOption");
      row.scoreModifierText = Text("Score", row.transform);
      return row;
    }

    private static StringOptionUI SeedRow() {
      var go = new GameObject("SeedOption", typeof(RectTransform));
      var row = go.AddComponent<StringOptionUI>();
      row.label = Text("Label", go.transform);
      row.field = Node("Field", go.transform, true).AddComponent<TMP_InputField>();
      Resources.Add("HostPrefabs/SeedOption", go);
      return row;
    }

    private static ActionOptionUI ActionRow() {
      var go = new GameObject("ActionOption", typeof(RectTransform));
      var row = go.AddComponent<ActionOptionUI>();
      row.label = Text("Label", go.transform);
      row.actionText = Text("Action", go.transform);
      row.toggle = Node("Toggle", go.transform, true).AddComponent<Toggle>();
      // A click on the toggle sets the row's value (an expandable option's panel opens or closes), as the prefab wires it.
      UnityEditor.Events.UnityEventTools.AddPersistentListener(row.toggle.onValueChanged, row.SetActiveValue);
      Resources.Add("HostPrefabs/ActionOption", go);
      return row;
    }

    /// <summary>A prefab asset of the menu's screens holding a T, with its label when it is a row.</summary>
    internal static T Prefab<T>(string name, string label = null) where T : Component {
      var go = new GameObject(name, typeof(RectTransform));
      var component = go.AddComponent<T>();
      if (label != null) ((OptionUI)(Component)component).label = Text(label, go.transform);
      Resources.Add("HostPrefabs/" + name, go);
      return component;
    }

    internal static TextMeshProUGUI Text(string name, Transform parent) => Node(name, parent, true).AddComponent<TextMeshProUGUI>();

    /// <summary>A node of the engine's UI (with its RectTransform) under a parent.</summary>
    internal static GameObject Node(string name, Transform parent, bool active) {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      go.SetActive(active);
      return go;
    }
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectAutomata.Tests
{
  /// <summary>Saving a running game (from the pause menu, by the autosave) and loading it back from the menu.</summary>
  public class SavegameTests : IDisposable
  {
    static readonly string Saves = System.IO.Path.Combine(Application.persistentDataPath, "TestSaves");

    public SavegameTests()
    {
      // The saves go to the user's application data folder: here a folder of the tests' own, as a new run finds it.
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Saves);
      typeof(SavegameStorage).GetField("savegamePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      if (Directory.Exists(Saves)) Directory.Delete(Saves, true);
    }

    public void Dispose()
    {
      Engine.Reset();
      if (Directory.Exists(Saves)) Directory.Delete(Saves, true);
    }

    /// <summary>Starts a new game from the menu's new-game screen and runs until the world is ready and its calendar set.</summary>
    internal static void StartNewGame(string seed, Dictionary<string, string> choices = null, bool freePlay = false)
    {
      HostStartTests.Start(600);
      HostNewGame.Play(seed, freePlay,
        choices ?? new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" } });
      WaitForGame(null);
    }

    /// <summary>Runs frames until a game other than the one given is up with its calendar set.</summary>
    internal static void WaitForGame(World previous)
    {
      for (int i = 0; i < 3000; i++)
      {
        Engine.Step();
        if (World.instance && World.instance != previous && World.instance.isWorldReady && TimeManager.instance.IsInvoking("NewDay")) return;
      }
      throw new TimeoutException("The game did not come up.");
    }

    /// <summary>The player goes back to the main menu from the pause menu and confirms.</summary>
    static MainMenu ReturnToMainMenu()
    {
      MenuScreens.LeaveGame();
      for (int i = 0; i < 600 && !(SceneManager.GetActiveScene().name == "MainMenu" && MainMenu.instance && !MainMenu.instance.isIngame); i++)
        Engine.Step();
      Engine.Step();
      return MainMenu.instance;
    }

    /// <summary>
    /// What a save holds, taken once no building is being placed: the competitors' and the towns' searches for a place
    /// run on the game's threads, and one still running would add its building to the game after the snapshot.
    /// </summary>
    static List<string> SnapshotToSave()
    {
      Assert.True(TestPlayer.Until(() => AiPlayerManager.instance.aiPlayers.All(ai => ai.hqBuilt && ai.buildingQueue.pendingRequestCount == 0)
        && SettlementManager.instance.settlements.All(s => s.buildingQueue.pendingRequestCount == 0)));
      return Snapshot();
    }

    /// <summary>What the player sees of a game: the date, every company's money and events, the map, each building and town, the view.</summary>
    static List<string> Snapshot()
    {
      var lines = new List<string> { "date " + TimeManager.instance.today, "world " + World.instance.worldName + " " + World.Size };
      lines.AddRange(ActorManager.instance.actors.Select(a => $"actor {a.id} {a} {(a.money != null ? MoneyManager.instance.GetBalance(a.money) : 0)}"));
      lines.AddRange(BuildingManager.instance.buildingsList.Select(b => $"building {b.buildingName} {b.tile} {b.rotation} {b.buildingOwner?.id} {b.settlement?.settlementName}"));
      lines.AddRange(SettlementManager.instance.settlements.Select(s => $"town {s.settlementName} {s.population}"));
      lines.AddRange(RegionManager.instance.regions.Select(r => $"region {r.id} {r.settlement?.settlementName} {PermitManager.instance.GetPermitOwner(r)?.id}"));
      lines.AddRange(ActorManager.instance.actors.Where(a => a.worldEvents != null)
        .SelectMany(a => a.worldEvents.GetActiveStaticEvents().Select(e => $"event {a.id} {e.data.name} {e.duration} {e.effects.Count} {e.region?.regionName}")));
      lines.AddRange(ActorManager.instance.actors.Where(a => a.loans != null)
        .SelectMany(a => a.loans.loans.Select(l => $"loan {a.id} {l.title} {l.amount} {l.remainingPayments}")));
      lines.Add("overlay " + MapOverlayManager.instance.currentOverlay?.id);
      lines.Add("season " + SeasonManager.instance.activeSeason?.name);
      SavegameCameraData camera = CameraManager.instance.GetSavegameData();
      lines.Add($"camera {camera.mode} {camera.position} {camera.zoom}");
      lines.Add("height " + string.Join(",", World.instance.height.GetHeightData()));
      lines.Add("water " + string.Join(",", World.Water.GetWaterData()));
      lines.Add("resources " + string.Join(",", World.ResourceNodes.GetResourceNodesData().Select(k => k.Key + ":" + k.Value.Count)));
      lines.Add("roads " + string.Join(",", State.instance.stateConnections));
      return lines;
    }

    [Fact]
    public void AGameSavedFromThePauseMenuLoadsFromTheMenusListWithItsDateMoneyWorldAndBuildings()
    {
      StartNewGame("42");
      // Days pass (once the headquarters stands, which shows the time controls): the daily roll brings the player an
      // event.
      var events = (WorldEventAgent)Player.humanPlayer.worldEvents;
      var seasonal = events.GetActiveStaticEvents().ToList();
      for (int d = 0; d < 50 && events.GetActiveStaticEvents().All(seasonal.Contains); d++) PlayedGame.RunDays(1, pause: true);
      Assert.Contains(events.GetActiveStaticEvents(), e => !seasonal.Contains(e));
      // A dynamic event runs too: loaded, it finds its objective's checker again.
      Assert.True(events.GetActiveDynamicEvents().Any() || WorldEventManager.instance.TriggerRandomDynamicEvent(TimeManager.instance.today));
      // The player looks at a town from above (the top-down camera's key), with the pollution overlay shown.
      CameraManager.instance.ActivateMode(CameraModeType.TOPDOWN);
      CameraManager.instance.LookAt(SettlementManager.instance.settlements.Last().region.center);
      TestPlayer.Overlay("pollution");
      // The player names the world in the HUD's field.
      var worldName = Object.FindObjectOfType<WorldNameInput>().GetComponent<TMPro.TMP_InputField>();
      worldName.text = "Green valley";
      worldName.onEndEdit.Invoke(worldName.text);
      Engine.Step();
      List<string> saved = SnapshotToSave();
      var errors = new LoggedErrors();
      MainMenu menu = MainMenu.instance;
      menu.Show();
      MenuScreens.Open(4);
      // The dialog's name field starts with the world's name (a frame after it opens): the player types the save's name
      // and presses Enter.
      var field = menu.saveGameDialog.GetComponentInChildren<TMPro.TMP_InputField>();
      Engine.Step();
      Assert.Equal("Green valley", field.text);
      field.text = "My game";
      Input.PressKey(KeyCode.Return, true);
      Engine.Step();
      Input.PressKey(KeyCode.Return, false);
      Assert.True(File.Exists(SavegameStorage.GetSavegamePath("My game")));

      menu = ReturnToMainMenu();
      Assert.True(menu.canContinueLastGame);
      // The save dialog lists the saves; a double click on one's row loads it.
      MenuScreens.Open(4);
      SavegameUI.SavegameUIEntry entry = Assert.Single(Listed(menu.savegameUi));
      // The menu's save dialog only loads: it has no name field.
      Assert.Null(menu.saveGameDialog.GetComponentInChildren<TMPro.TMP_InputField>());
      Assert.Equal("My game", entry.header.name);
      MenuScreens.ClickRow(menu.savegameUi, entry);
      MenuScreens.ClickRow(menu.savegameUi, entry);
      WaitForGame(null);

      Assert.True(World.instance.isLoadedFromSavegame);
      Assert.Equal(saved, Snapshot());
      Assert.Contains(saved, l => l.StartsWith("loan " + Player.humanPlayer.id));
      // The other overlays work as well: the traffic overlay fades in.
      MapLayersUI.MapOverlay traffic = Object.FindObjectOfType<MapLayersUI>().overlays.Single(o => o.overlay.id == "traffic");
      TestPlayer.Overlay("traffic");
      for (int i = 0; i < 60; i++) Engine.Step();
      Assert.True(traffic.visible);
      Assert.False(((MapOverlayBase)traffic.overlay).isFading);
      // The loaded game goes on from the saved day.
      GameDate day = TimeManager.instance.today;
      PlayedGame.RunDays(1);
      Assert.Equal(day.AddDays(1), TimeManager.instance.today);
      // The loaded world keeps its name: the HUD's field and the save dialog's start with it.
      Assert.Equal("Green valley", Object.FindObjectOfType<WorldNameInput>().GetComponent<TMPro.TMP_InputField>().text);
      MainMenu.instance.Show();
      MenuScreens.Open(4);
      Engine.Step();
      Assert.Equal("Green valley", MainMenu.instance.saveGameDialog.GetComponentInChildren<TMPro.TMP_InputField>().text);
      // In a game, the dialog's Load loads the save picked once the player confirms; Delete all, confirmed, deletes the saves.
      SavegameUI list = MainMenu.instance.savegameUi;
      MenuScreens.ClickRow(list, Assert.Single(Listed(list)));
      MenuScreens.Click(list, "Load");
      MenuScreens.Answer(1);
      WaitForGame(World.instance);
      Assert.Equal(saved, Snapshot());
      MainMenu.instance.Show();
      MenuScreens.Open(4);
      MenuScreens.Click(list, "DeleteAll");
      MenuScreens.Answer(1);
      Assert.Empty(SavegameStorage.GetAllSavegamePaths());
      errors.Dispose();
      Assert.Empty(errors);
    }

    /// <summary>The save dialog's savegames, once it has read them (in the background).</summary>
    static SavegameUI.SavegameUIEntry[] Listed(SavegameUI list)
    {
      Assert.True(TestPlayer.Until(() => list.loadingTask == null));
      return list.savegames;
    }

    [Fact]
    public void ADateNeverSetSuchAsAQueuedAuctionsStartIsReadBackUnsetWithoutAnError()
    {
      var errors = new LoggedErrors();
      var stream = new MemoryStream();
      Serializer.Serialize(new BinaryWriter(stream), default(GameDate));
      Serializer.Serialize(new BinaryWriter(stream), new GameDate(2, 3, 4));
      stream.Position = 0;
      var reader = new BinaryReader(stream);
      Assert.Equal(default(GameDate), Serializer.Deserialize(reader));
      Assert.Equal(new GameDate(2, 3, 4), Serializer.Deserialize(reader));
      errors.Dispose();
      Assert.Empty(errors);
    }

    [Fact]
    public void ASavesValueOfATypeThatNoSaveHoldsIsReadAsNullAndTheSavesOwnValuesAroundItLoad()
    {
      // The campaign's statistics, as a save holds them, and a value of a type that no save holds (a save from
      // another user may name any type).
      var sales = new Dictionary<string, double> { { "Food", 12.5 } };
      var moves = new HashSet<CameraManipulationType> { CameraManipulationType.Move };
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);
      Serializer.Serialize(writer, sales);
      Serializer.Serialize(writer, new Version(1, 2));
      Serializer.Serialize(writer, moves);
      stream.Position = 0;
      var reader = new BinaryReader(stream);
      var errors = new LoggedErrors();
      Assert.Equal(sales, Serializer.Deserialize(reader));
      Assert.Null(Serializer.Deserialize(reader));
      Assert.Equal(moves, Serializer.Deserialize(reader));
      errors.Dispose();
      Assert.Contains(errors, e => e.Contains("Unexpected type in savegame: System.Version"));
    }

    [Fact]
    public void TheAutosaveRotatesThroughItsSlotsAndTheMenusContinueLoadsTheLatestSave()
    {
      StartNewGame("7");
      // The player's options: autosave off at first, two autosave slots.
      GameOptions.autosaveInterval = float.PositiveInfinity;
      GameOptions.autosaveSlots = 2;
      PlayedGame.RunDays(2, pause: true);
      List<string> saved = SnapshotToSave();

      // Autosaving every second of real time: the saves take slots 2, 1, 2...
      GameOptions.autosaveInterval = 1f;
      for (int i = 0; i < 200; i++) Engine.Step();
      SavegameStorage.WaitSavingCompleted();
      Assert.Equal(new[] { "Autosave 1.sav", "Autosave 2.sav" }, SavegameStorage.GetAllSavegamePaths().Select(System.IO.Path.GetFileName).OrderBy(n => n));
      GameOptions.autosaveInterval = float.PositiveInfinity;

      MainMenu menu = ReturnToMainMenu();
      Assert.True(menu.canContinueLastGame);
      // The player deletes the older autosave with its row's button in the save dialog.
      MenuScreens.Open(4);
      MenuScreens.ClickRow(menu.savegameUi, Listed(menu.savegameUi).Single(e => System.IO.Path.GetFileName(e.path) == "Autosave 1.sav"), "Delete");
      Assert.Equal("Autosave 2.sav", System.IO.Path.GetFileName(Assert.Single(Listed(menu.savegameUi)).path));
      MenuScreens.Click("Continue");
      WaitForGame(null);
      Assert.Equal(saved, Snapshot());
    }

    /// <summary>The player presses and releases the key that the content binds to a button.</summary>
    internal static void PressKey(string button)
    {
      KeyCode key = InputManager.instance.GetKeys(GameData.instance.GetAsset<InputButton>(button))[0].keyCode;
      Input.PressKey(key, true);
      Engine.Step();
      Engine.Step();
      Input.PressKey(key, false);
      Engine.Step();
    }

    [Fact]
    public void TheQuickSaveKeySavesTheGameAndTheQuickLoadKeyLoadsItBack()
    {
      StartNewGame("11", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      // A mill of the player's: its fleet keeps trucks ready in the pool (its content's initial vehicle amount, 2).
      PermitManager.instance.GrantAllPermitsToPlayer();
      PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
      PlayedGame.RunDays(2, pause: true);
      List<string> saved = SnapshotToSave();
      PressKey("QuickSave");
      SavegameStorage.WaitSavingCompleted();
      Assert.True(SavegameStorage.SavegameExists("Quicksave"));

      PlayedGame.RunDays(2, pause: true);
      World played = World.instance;
      PressKey("QuickLoad");
      WaitForGame(played);
      Assert.True(World.instance.isLoadedFromSavegame);
      Assert.Equal(saved, Snapshot());
      Assert.Equal(2, Resources.FindObjectsOfTypeAll<Vehicle>().Count(v => v.GetOwner() == Player.humanPlayer && !v.gameObject.activeSelf));
    }

    [Fact]
    public void LoadingASaveChecksItsModuleVersionAndModsFirstAndAsksBeforeLoadingAnOutdatedOne()
    {
      HostStartTests.Start(600);
      MainMenu menu = MainMenu.instance;
      SavegameUI list = menu.savegameUi;
      SavegameHeader Header(string module, int version, params string[] mods) => new SavegameHeader {
        name = "Old", module = module, saveFormatVersion = version,
        mods = mods.Select(m => new SavegameHeader.ModEntryInfo { name = m, version = 1 }).ToArray()
      };
      bool Asked() => menu.dialog.gameObject.activeSelf;
      MenuScreens.Open(4);

      // A save of a module whose DLC the player doesn't own is refused: the dialog's answer loads nothing.
      list.LoadGame(Header(HostAssets.DlcModuleId, 2000), "dlc.sav");
      Assert.True(Asked());
      MenuScreens.Answer(1);
      Assert.False(WorldStartupParameters.IsStaged());

      // Formats before the module system (below 200) and between 300 and 1999 are outdated; saves of mods that
      // aren't loaded are missing them: the player is asked, and "No" loads nothing.
      foreach (SavegameHeader header in new[] { Header(null, 199), Header(HostAssets.BaseModuleId, 300), Header(null, 1999),
                 Header(HostAssets.BaseModuleId, 2000, "Base", "Missing") })
      {
        list.LoadGame(header, "old.sav");
        Assert.True(Asked());
        MenuScreens.Answer(2);
        Assert.False(WorldStartupParameters.IsStaged());
      }

      // An outdated format loads when the player says "Yes"; formats 200 to 299 and from 2000 load at once.
      list.LoadGame(Header(null, 150), "old.sav");
      MenuScreens.Answer(1);
      Assert.Equal("old.sav", ((WorldStartupParameters.WorldSourceLoad)WorldStartupParameters.Retrieve().worldSource).fileName);
      list.LoadGame(Header(null, 299, "Base"), "current.sav");
      Assert.False(Asked());
      Assert.Equal("current.sav", ((WorldStartupParameters.WorldSourceLoad)WorldStartupParameters.Retrieve().worldSource).fileName);
    }
  }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>A new game as the player starts it from the menu's new-game screen, generated and run by the game.</summary>
  public class NewGameTests
  {
    [Fact]
    public void ANewGameGeneratesItsWorldFromTheSeedAndItsCalendarAdvancesADayOnTheGamesSchedule()
    {
      // The new-game screen's Play: WorldInitializer runs World.Generate, GenerateMeshes and FinishInitialization,
      // whose late listeners start the calendar; a new game starts paused.
      var choices = new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "Rivers", "1" } };
      SavegameTests.StartNewGame("42", choices);
      try
      {
        string world = Print();
        Assert.Equal("game", SceneManager.GetActiveScene().name);
        Assert.True(World.instance.isWorldReady);
        Assert.Equal(42, World.seed);
        Assert.Equal(128, World.Size);
        Assert.True(SpeedControls.instance.isPaused);

        // Terrain with water, regions each with a settlement built up around its town centre, resource sites,
        // the State's roads out to the map's edges and its building, and the AI player chosen on the screen.
        Assert.Contains(Enumerable.Range(0, World.SizeIndex), World.Water.IsWater);
        var regions = RegionManager.instance.regions.ToList();
        Assert.True(regions.Count >= 3);
        Assert.All(regions, r => Assert.NotNull(r.settlement));
        Assert.All(SettlementManager.instance.settlements, s => Assert.True(s.population > 0));
        Assert.Contains(regions, r => r.resourceSites.Count > 0);
        Assert.True(State.instance.stateConnections.count > 0);
        Assert.NotNull(State.instance.stateBuilding);
        Assert.Equal(1, AiPlayerManager.instance.aiPlayers.count);
        Assert.Equal(2000000, MoneyManager.instance.GetBalance(Player.humanPlayer.money), 0);

        // Unpaused at the first speed, a day lasts the calendar's secondsPerDay of game time.
        GameDate start = TimeManager.instance.today;
        TestPlayer.Speed(0);
        int frames = 0;
        while (TimeManager.instance.today == start && frames < 1000)
        {
          Engine.Step();
          frames++;
        }
        Assert.Equal(start.AddDays(1), TimeManager.instance.today);
        Assert.InRange(frames, TimeManager.instance.secondsPerDay / Engine.stepSeconds - 2, TimeManager.instance.secondsPerDay / Engine.stepSeconds + 2);

        // The same seed and choices make the same world again, down to the houses the towns built.
        SavegameTests.StartNewGame("42", choices);
        Assert.Equal(world, Print());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void FreePlayPickedOnTheNewGameScreenRefusesAHeightmapThatCannotBeReadAndStartsOnOneThatCan()
    {
      // In the heightmaps folder: a file that is no image, and a slope rising from west to east.
      string broken = System.IO.Path.Combine(TextureMapImporter.heightmapsPath, "Broken.png");
      string slope = System.IO.Path.Combine(TextureMapImporter.heightmapsPath, "Slope.png");
      System.IO.Directory.CreateDirectory(TextureMapImporter.heightmapsPath);
      System.IO.File.WriteAllText(broken, "not an image");
      var image = new Texture2D(128, 128);
      for (int x = 0; x < 128; x++)
        for (int y = 0; y < 128; y++) image.SetPixel(x, y, Color.white * (x / 128f));
      System.IO.File.WriteAllBytes(slope, image.EncodeToPNG());
      try
      {
        HostStartTests.Start(600);
        // The menu's new game, its free play tab.
        NavigationMenuUI modes = MenuScreens.Open((int)MainMenu.ViewId.GAME_MODES).GetComponentInChildren<NavigationMenuUI>();
        GameObject screen = MenuScreens.Select(modes, 1);
        Assert.Equal(DifficultyScreenViewModel.GameMode.FREEPLAY, screen.GetComponent<DifficultyScreenViewModel>().gameMode);

        // A click on the heightmap row's button ("Choose") opens its panel, which lists the folder's files; the player
        // picks the broken one.
        MenuScreens.Row<ActionOptionUI>(screen, "Heightmap").toggle.isOn = true;
        var heightmaps = screen.GetComponentInChildren<HeightmapSelectionViewModel>();
        Assert.True(heightmaps.gameObject.activeInHierarchy);
        for (int i = 0; i < 60 && heightmaps.heightmaps.Count < 3; i++) Engine.Step();
        while (heightmaps.selectedHeightmapName != "Broken") TestPlayer.ClickButton(heightmaps, "NextHeightmap");
        for (int i = 0; i < 10; i++) Engine.Step();

        // Play: the screen's error dialog, in the content's language, and no game.
        TestPlayer.ClickButton(screen.transform, "Play");
        Engine.Step();
        EasyDialog dialog = MainMenu.instance.dialog;
        Assert.Equal("The game could not be started.", dialog.headlineText.text);
        Assert.Equal("The heightmap could not be read.", dialog.messageText.text);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        MenuScreens.Answer(1);

        // On the slope, free play starts: infinite money, no competitors; the land rises eastwards.
        while (heightmaps.selectedHeightmapName != "Slope") TestPlayer.ClickButton(heightmaps, "NextHeightmap");
        // The broken file leaves the folder: the list shrinks, and the slope stays chosen.
        System.IO.File.Delete(broken);
        Assert.True(TestPlayer.Until(() => heightmaps.heightmaps.Count == 2, 30));
        Assert.Equal("Slope", heightmaps.selectedHeightmapName);
        TestPlayer.ClickButton(screen.transform, "Play");
        SavegameTests.WaitForGame(null);
        Assert.True(float.IsInfinity((float)MoneyManager.instance.GetBalance(Player.humanPlayer.money)));
        Assert.Equal(0, AiPlayerManager.instance.aiPlayers.count);
        int row = World.Size / 2;
        Assert.True(World.Height.GetHeightTile(Tile.GetIndex(World.Size - 8, row)) > World.Height.GetHeightTile(Tile.GetIndex(8, row)) + 5);
      }
      finally
      {
        System.IO.File.Delete(broken);
        System.IO.File.Delete(slope);
        Engine.Reset();
      }
    }

    /// <summary>What the host prints of the world (Host.HostReport), and where each building stands.</summary>
    static string Print()
    {
      var printed = new System.IO.StringWriter();
      System.IO.TextWriter console = System.Console.Out;
      System.Console.SetOut(printed);
      Host.HostReport.World();
      System.Console.SetOut(console);
      return printed + string.Join(" ", BuildingManager.instance.buildingsList.Select(b => $"{b.prefab.name}@{b.tile}").OrderBy(b => b));
    }
  }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// A test playing a new game (128 tiles, seed 42) the way the player does: through the construction bar's entries
  /// and the build modes, pointing at tiles and clicking or dragging with the mouse.
  /// </summary>
  internal static class TestPlayer
  {
    /// <summary>Starts a new game from the menu as the host does and runs frames until its calendar is set (paused).</summary>
    public static void StartGame(int ai = 0, bool freePlay = false, string terraforming = "On")
    {
      var choices = new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", ai.ToString() }, { "Rivers", "1" }, { "Terraforming", terraforming } };
      SavegameTests.StartNewGame("42", choices, freePlay);
    }

    /// <summary>
    /// Runs frames until the condition holds (at most the given number); true if it held. While it waits, each frame
    /// also lets a millisecond pass, as a player's frames do, for the game's work on pool threads (path searches,
    /// the AI's placement search) that the condition may wait for.
    /// </summary>
    public static bool Run(int frames, System.Func<bool> until = null)
    {
      for (int i = 0; i < frames; i++)
      {
        if (until != null)
        {
          if (until()) return true;
          System.Threading.Thread.Sleep(1);
        }
        Step();
      }
      return until == null || until();
    }

    /// <summary>
    /// Runs frames, as Run does, until the condition holds or the seconds of wall-clock time have passed; true if it held.
    /// For what the game's threads hand back (a path found, a place searched): on a busy machine they fall behind the
    /// frames, so no count of frames or days is enough.
    /// </summary>
    public static bool Until(System.Func<bool> condition, double seconds = 300)
    {
      var watch = System.Diagnostics.Stopwatch.StartNew();
      while (!condition())
      {
        if (watch.Elapsed.TotalSeconds > seconds) return false;
        System.Threading.Thread.Sleep(1);
        Step();
      }
      return true;
    }

    /// <summary>
    /// One frame, once the build modes' path search on its own thread has ended: a player's frames take the time that
    /// search needs, the stand-in's take none, and a search still running when the next one starts shares its pooled path.
    /// </summary>
    private static void Step()
    {
      Pathfinding.astar.customThread?.Join();
      Engine.Step();
    }

    /// <summary>
    /// The pointer over a tile: on the screen where the camera shows the tile, and the tile set as MousePos publishes it
    /// (the engine's raycast finds nothing here).
    /// </summary>
    public static void Point(int tile)
    {
      Input.MovePointer(Camera.main.WorldToScreenPoint(World.Pos(tile)));
      MousePos.tileIndex = tile;
      Tile.GetCoordinates(tile, out MousePos.tileX, out MousePos.tileY);
      MousePos.terrainPos = World.Pos(tile);
      Step();
    }

    /// <summary>Points at a tile and clicks it (the left button, or another), then lets the given frames run.</summary>
    public static void Click(int tile, int frames = 60, int button = 0)
    {
      Point(tile);
      Input.PressMouseButton(button, true);
      Step();
      Input.PressMouseButton(button, false);
      Run(frames);
    }

    /// <summary>Presses on one tile, drags to another (waiting for the mode to follow) and releases there.</summary>
    public static void Drag(int from, int to, int frames = 30)
    {
      Point(from);
      Input.PressMouseButton(0, true);
      Run(2);
      Point(to);
      Run(frames);
      Input.PressMouseButton(0, false);
      Run(frames);
    }

    public static double Money(IActor actor) => MoneyManager.instance.GetBalance(actor.money);

    /// <summary>
    /// The host's search (HostScenes.Spots): a tile of the region, away from the map's edges, where a rule (by default
    /// all the prefab's placement rules) lets the player build (in a context, such as the hub of a module); the first
    /// after skipping some, or -1.
    /// </summary>
    public static int FindSpot(Building prefab, Region region, Direction rotation, int skip = 0, IBuildingPlacementRestriction rule = null, PlacementContext context = null)
      => Host.HostScenes.Spots(prefab, region, rotation, rule, context).Skip(skip).DefaultIfEmpty(-1).First();

    /// <summary>The region with the most tiles, where the player puts the headquarters (as the host's player does).</summary>
    public static Region LargestRegion() => Host.HostScenes.LargestRegion();

    /// <summary>
    /// Clicks the headquarters button (with the assistant, which hides it, the headquarters in the menu a new game opens)
    /// and places the headquarters in the region.
    /// </summary>
    public static Building PlaceHq(Region region)
    {
      Point(Tile.GetIndex(World.Size / 2, World.Size / 2));
      if (GameParametersManager.instance.world.assistant) Entry("Headquarters");
      else
      {
        Assert.True(Run(60, () => Object.FindObjectOfType<HQConstructionBarUIViewModel>()));
        ClickButton(Object.FindObjectOfType<HQConstructionBarUIViewModel>(), "Build");
      }
      Click(FindSpot(BuildBuildingMode.instance.currentPrefab, region, BuildBuildingMode.instance.rotation));
      return Player.humanPlayer.hq;
    }

    /// <summary>
    /// The HUD's time controls, which show once the player's headquarters stands: the player places it first (in the
    /// largest region) if it doesn't.
    /// </summary>
    public static SpeedControlsViewModel TimeControls()
    {
      if (!Player.humanPlayer.hqBuilt) PlaceHq(LargestRegion());
      Run(120, () => Object.FindObjectOfType<SpeedControlsViewModel>());
      return Object.FindObjectOfType<SpeedControlsViewModel>();
    }

    /// <summary>Clicks the speed button of the level (0, the slowest, to 2) on the HUD's time controls.</summary>
    public static void Speed(int level) => ClickButton(TimeControls(), "Speed" + (level + 1));

    /// <summary>Demolishes what stands on the tile with the demolish mode, confirms the refund and lets the given frames run.</summary>
    public static void Demolish(int tile, int frames)
    {
      DemolishBuildMode.instance.StartMode();
      Drag(tile, tile, 2);
      Confirm();
      Run(frames);
      DemolishBuildMode.instance.StopMode();
    }

    /// <summary>
    /// Clicks the OK (or the given button, its Cancel) of the popup that asks to confirm (a demolition, costly terraforming)
    /// once it shows.
    /// </summary>
    public static void Confirm(string button = "Confirm")
    {
      var popup = Object.FindObjectOfType<ConfirmationPopup>();
      Assert.True(Run(60, () => popup.GetComponentsInChildren<UnityEngine.UI.Button>().Any(b => b.name == button)));
      ClickButton(popup, button);
    }

    /// <summary>The construction bar on the HUD.</summary>
    public static ConstructionBarViewModel Bar => Object.FindObjectOfType<ConstructionBarViewModel>();

    /// <summary>Clicks the construction bar's button of the command that does the given thing (a button shown and enabled).</summary>
    public static void Command(ConstructionBarCommandBehaviour behaviour)
    {
      ConstructionBarCommandViewModel button = null;
      Assert.True(Run(60, () => (button = Rows<ConstructionBarCommandViewModel>(Bar).SingleOrDefault(c => c.command.behaviour == behaviour)) != null));
      Assert.True(button.isEnabled, button.commandName + " is disabled");
      ClickRow(Bar, button);
    }

    /// <summary>Clicks the construction bar's command, then the entry of the given name in the menu it opens.</summary>
    public static IConstructionBarMenuEntry Pick(ConstructionBarCommandBehaviour behaviour, string entry)
    {
      Command(behaviour);
      return Entry(entry);
    }

    /// <summary>Clicks the entry of the given name in the construction bar's open menu, once it shows.</summary>
    public static IConstructionBarMenuEntry Entry(string name)
    {
      IConstructionBarMenuEntry entry = null;
      Assert.True(Run(60, () => (entry = Rows<IConstructionBarMenuEntry>(Bar).SingleOrDefault(e => e.name == name)) != null), name + " is not in the menu");
      ClickRow(Bar, entry);
      return entry;
    }

    /// <summary>Clicks the map layers panel's row of the overlay of the given id, which shows or hides it.</summary>
    public static void Overlay(string id)
    {
      var layers = Object.FindObjectOfType<MapLayersUI>();
      MapLayersUI.MapOverlay overlay = layers.overlays.Single(o => o.overlay.id == id);
      Assert.True(Run(60, () => Rows<MapLayersUI.MapOverlay>(layers).Contains(overlay)));
      ClickRow(layers, overlay);
    }

    /// <summary>
    /// Picks a building in a menu of the construction bar (the decorations' by default) and places it on a free spot of
    /// the region; returns the spot.
    /// </summary>
    public static int Place(Building prefab, Region region, int skip = 0, ConstructionBarCommandBehaviour menu = ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU)
    {
      Pick(menu, prefab.constructionBarLabel);
      int spot = FindSpot(prefab, region, BuildBuildingMode.instance.rotation, skip);
      Click(spot);
      return spot;
    }

    /// <summary>What the rows of a screen's lists show (the items they are bound to) that are T.</summary>
    public static T[] Rows<T>(Component screen) =>
      screen.GetComponentsInChildren<UI.DataBindings.DataBindingListElement>().Select(row => row.cachedObject).OfType<T>().ToArray();

    /// <summary>The screen's row of the item.</summary>
    public static UI.DataBindings.DataBindingListElement Row(Component screen, object item) =>
      screen.GetComponentsInChildren<UI.DataBindings.DataBindingListElement>().Single(r => r.cachedObject == item);

    /// <summary>
    /// Clicks the screen's row of the item (or the row's button of the given name); the screen shows what follows in the
    /// next frame.
    /// </summary>
    public static void ClickRow(Component screen, object item, string button = null)
    {
      var row = Row(screen, item);
      if (button == null) row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
      else ClickButton(row, button);
      Step();
    }

    /// <summary>Clicks the shown button of the given name among the object's children.</summary>
    public static void ClickButton(Component under, string button) =>
      under.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == button).onClick.Invoke();

    /// <summary>Clicks the button of the given name on the HUD's toolbar (MainUIToolbar).</summary>
    public static void Toolbar(string button) =>
      Object.FindObjectsOfType<MainUIToolButton>().Single(b => b.name == button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
  }

  /// <summary>The errors and exceptions that the game logs from the collector's making until it is disposed.</summary>
  internal sealed class LoggedErrors : List<string>, System.IDisposable
  {
    public LoggedErrors() => Application.logMessageReceived += Log;

    private void Log(string text, string stack, LogType type)
    {
      if (type == LogType.Error || type == LogType.Exception) Add(text);
    }

    public void Dispose() => Application.logMessageReceived -= Log;
  }

  /// <summary>Placing, paying for, undoing and demolishing buildings; the headquarters; the eyedropper; terraforming.</summary>
  public class BuildingPlacementTests
  {
    [Fact]
    public void TheHeadquartersPickedInTheMenuANewGameOpensGrantsItsRegionAndTheAiStartsElsewhere()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        Building hqPrefab = PlayedGame.Asset<Building>("Headquarters");
        Assert.False(ai.buildingQueue.HasRequestForBuilding(hqPrefab));
        Region region = TestPlayer.LargestRegion();

        // A new game opens the construction bar's headquarters menu, where the player picks the headquarters.
        Assert.True(TestPlayer.Bar.menu.isOpen);
        TestPlayer.Entry("Headquarters");
        TestPlayer.Click(TestPlayer.FindSpot(hqPrefab, region, BuildBuildingMode.instance.rotation));
        Building hq = Player.humanPlayer.hq;

        Assert.NotNull(hq);
        Assert.Equal(region, hq.region);
        Assert.Same(Player.humanPlayer, hq.buildingOwner);
        Assert.Same(hq, BuildingManager.instance.GetBuilding(hq.tile));
        Assert.False(BuildBuildingMode.instance.enabled);
        // The menu closes, and its command leaves the bar.
        Assert.False(TestPlayer.Bar.menu.isOpen);
        Assert.DoesNotContain(TestPlayer.Bar.commands, c => c.command.behaviour == ConstructionBarCommandBehaviour.OPEN_ADMINISTRATIVE_BUILDINGS_MENU);
        Assert.Same(Player.humanPlayer, PermitManager.instance.GetPermitOwner(region));
        // Only now is the AI handed a starting region, which is not the player's, and it builds there.
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        Assert.NotEqual(region, ai.hq.region);
        Assert.Same(ai, PermitManager.instance.GetPermitOwner(ai.hq.region));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ABuildingIsPaidForAndCanBeUndoneForItsFullPriceOnlyWhileTheGameIsPaused()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        Building park = PlayedGame.Asset<Building>("Park");
        double money = TestPlayer.Money(Player.humanPlayer);
        int spot = TestPlayer.Place(park, region);

        Building built = BuildingManager.instance.GetBuilding(spot);
        Assert.Same(park, built.prefab);
        Assert.Same(Player.humanPlayer, built.buildingOwner);
        Assert.Contains(built, Player.humanPlayer.buildings);
        Assert.Equal(money - 10000, TestPlayer.Money(Player.humanPlayer));
        Assert.Equal(10000, built.paidToBuildAmount);
        Assert.True(World.Block.IsBlocked(spot, BlockReason.Building));
        Assert.False(BuildBuildingMode.instance.enabled);

        // The construction bar's undo removes it and gives the whole price back.
        TestPlayer.Command(ConstructionBarCommandBehaviour.UNDO);
        TestPlayer.Run(2);
        Assert.Null(BuildingManager.instance.GetBuilding(spot));
        Assert.False(World.Block.IsBlocked(spot, BlockReason.Building));
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
        Assert.False(TestPlayer.Bar.commands.Single(c => c.command.behaviour == ConstructionBarCommandBehaviour.UNDO).isEnabled);

        // Once the game runs, what was built can no longer be undone.
        TestPlayer.Place(park, region);
        Assert.True(BuildModeUndo.instance.canUndo);
        TestPlayer.Speed(0);
        TestPlayer.Run(2);
        Assert.False(BuildModeUndo.instance.canUndo);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ADraggedDemolitionAsksFirstAndThenRefundsThreeQuartersOfThePrice()
    {
      TestPlayer.StartGame();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        int spot = TestPlayer.Place(PlayedGame.Asset<Building>("Park"), hq.region);
        TestPlayer.Speed(0);
        TestPlayer.Run(2);
        double money = TestPlayer.Money(Player.humanPlayer);
        var popup = Object.FindObjectOfType<ConfirmationPopup>();
        Tile.GetCoordinates(spot, out int x, out int y);

        // The construction bar's demolish tool: a drag over the park and the tiles around it.
        TestPlayer.Command(ConstructionBarCommandBehaviour.START_DEMOLISH_MODE);
        TestPlayer.Drag(Tile.GetIndex(x - 1, y - 1), Tile.GetIndex(x + 2, y + 2), 2);

        Assert.True(popup.visible);
        Assert.Equal(7500, popup.refundedAmount);
        TestPlayer.Confirm("Cancel");
        TestPlayer.Run(2);
        Assert.NotNull(BuildingManager.instance.GetBuilding(spot));

        TestPlayer.Drag(Tile.GetIndex(x, y), Tile.GetIndex(x + 1, y + 1), 2);
        TestPlayer.Confirm();
        TestPlayer.Run(2);
        Assert.Null(BuildingManager.instance.GetBuilding(spot));
        Assert.Equal(money + 7500, TestPlayer.Money(Player.humanPlayer));
        // The headquarters is never demolished.
        TestPlayer.Drag(hq.tile, hq.tile, 2);
        Assert.False(popup.visible);
        Assert.Same(hq, BuildingManager.instance.GetBuilding(hq.tile));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void NothingIsBuiltOrPaidOutsideTheRegionsThePlayerHoldsOnTilesInTheWayOrWithoutTheMoney()
    {
      TestPlayer.StartGame();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        Building park = PlayedGame.Asset<Building>("Park");
        var ground = PlayedGame.Asset<CanBuildAtRestriction>("CanBuildAt");
        Region other = RegionManager.instance.regions.First(r => r != hq.region && TestPlayer.FindSpot(park, r, Direction.South, 0, ground) >= 0);
        double money = TestPlayer.Money(Player.humanPlayer);
        int buildings = BuildingManager.instance.buildingsList.Count;

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, "Park");
        Direction rotation = BuildBuildingMode.instance.rotation;
        // Free ground, but in a region whose permit the player does not hold.
        TestPlayer.Click(TestPlayer.FindSpot(park, other, rotation, 0, ground));
        // Where the headquarters stands.
        TestPlayer.Click(hq.tile);
        Assert.Equal(buildings, BuildingManager.instance.buildingsList.Count);
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
        Assert.True(BuildBuildingMode.instance.enabled);

        // A good spot, but the player has spent all but 5000.
        MoneyManager.instance.EasyMoneySend(Player.humanPlayer.money, State.instance.money, money - 5000, MoneyManager.instance.cheatCategory);
        TestPlayer.Click(TestPlayer.FindSpot(park, hq.region, rotation));
        Assert.Equal(buildings, BuildingManager.instance.buildingsList.Count);
        Assert.Equal(5000, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AMenuScrolledRightWithNoGroupsBeyondItsSlotsLeavesTheNextMenuShowingItsOwnEntries()
    {
      TestPlayer.StartGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Command(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU);
        Assert.True(TestPlayer.Run(60, () => TestPlayer.Bar.menu.isOpen && !TestPlayer.Bar.menu.canScrollInAnyDirection));
        TestPlayer.ClickButton(TestPlayer.Bar.transform.Find("Menu"), "ScrollRight");
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, "Park");
        Assert.True(BuildBuildingMode.instance.enabled);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheEyedropperPicksAHoveredBuildingToPlaceAnotherLikeIt()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        Building park = PlayedGame.Asset<Building>("Park");
        Building first = BuildingManager.instance.GetBuilding(TestPlayer.Place(park, region));

        TestPlayer.Command(ConstructionBarCommandBehaviour.START_EYEDROPPER_MODE);
        TestPlayer.Click(first.tile, 1);

        Assert.False(BuildEyedropperMode.instance.enabled);
        Assert.True(BuildBuildingMode.instance.enabled);
        Assert.Same(park, BuildBuildingMode.instance.currentPrefab);
        Assert.Equal(first.rotation, BuildBuildingMode.instance.rotation);
        int spot = TestPlayer.FindSpot(park, region, first.rotation);
        TestPlayer.Click(spot);
        Assert.Same(park, BuildingManager.instance.GetBuilding(spot).prefab);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheHeadquartersIsRelocatedWhereThePlayerClicksOrRebuiltWhereItStoodWhenThePlayerCancels()
    {
      TestPlayer.StartGame();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        int oldTile = hq.tile;
        double money = TestPlayer.Money(Player.humanPlayer);
        // The HUD's toolbar shows the headquarters' button once it stands; it opens the overview with its relocate button.
        TestPlayer.Toolbar("HQOverviewButton");
        var overview = Object.FindObjectOfType<HQOverviewUIViewModel>();

        TestPlayer.ClickButton(overview, "Relocate");
        TestPlayer.Run(2);
        Assert.False(Player.humanPlayer.hqBuilt);
        Assert.Null(BuildingManager.instance.GetBuilding(oldTile));
        Assert.True(BuildBuildingMode.instance.enabled);
        // A right click leaves the placement: the headquarters comes back where it stood.
        TestPlayer.Click(oldTile, 2, 1);
        Assert.False(BuildBuildingMode.instance.enabled);
        Assert.True(Player.humanPlayer.hqBuilt);
        Assert.Equal(oldTile, Player.humanPlayer.hq.tile);

        TestPlayer.ClickButton(overview, "Relocate");
        TestPlayer.Run(2);
        int spot = TestPlayer.FindSpot(BuildBuildingMode.instance.currentPrefab, hq.region, BuildBuildingMode.instance.rotation, 20);
        TestPlayer.Click(spot);
        Assert.Equal(spot, Player.humanPlayer.hq.tile);
        Assert.Null(BuildingManager.instance.GetBuilding(oldTile));
        Assert.Single(BuildingManager.instance.buildingsList, b => b.GetComponent<Headquarters>() && b.buildingOwner == Player.humanPlayer);
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AParkIsRefusedWhereItsFootprintRunsOffTheMapAndAFarmsRecipeTabAddsAField()
    {
      // Every region is the player's: only the map's edges refuse the park.
      PlayedGame.NewGame();
      var errors = new LoggedErrors();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        double money = TestPlayer.Money(Player.humanPlayer);
        int buildings = BuildingManager.instance.buildingsList.Count;

        // Pointed at the map's corners, the park's footprint runs off the map: it is refused there.
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, "Park");
        int last = World.Size - 1;
        foreach (int corner in new[] { Tile.GetIndex(0, 0), Tile.GetIndex(last, 0), Tile.GetIndex(0, last), Tile.GetIndex(last, last) })
          TestPlayer.Click(corner, 2);
        Assert.True(BuildBuildingMode.instance.enabled);
        Assert.Equal(buildings, BuildingManager.instance.buildingsList.Count);
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));

        // On a row free at both the west and the east edge, the footprint fits at one edge and runs off the other,
        // where it is refused rather than wrapped onto the other side of the map.
        bool Free(int x, int y) => !World.Block.IsBlocked(Tile.GetIndex(x, y), BlockReason.CantBuild | BlockReason.CantBuildNetwork);
        int row = Enumerable.Range(3, World.Size - 6).First(y => new[] { 0, 1, last - 1, last }.All(x => Enumerable.Range(-2, 5).All(d => Free(x, y + d))));
        TestPlayer.Click(Tile.GetIndex(0, row));
        TestPlayer.Click(Tile.GetIndex(last, row));
        Building built = Assert.Single(Player.humanPlayer.buildings, b => b.prefab.name == "Park");
        var footprint = new List<int>();
        built.prefab.topology.GetAffectedTiles(built.tile, built.rotation, footprint);
        Assert.Equal(1, footprint.Max(t => t % World.Size) - footprint.Min(t => t % World.Size));
        Assert.Equal(money - 10000, TestPlayer.Money(Player.humanPlayer));

        // Once the farm stands, the mode goes on with its fields. Left, the "add field" of the recipe tab in the farm's
        // panel starts them again.
        Building field = PlayedGame.Asset<Building>("WheatField");
        Building farm = BuildingManager.instance.GetBuilding(TestPlayer.Place(PlayedGame.Asset<Building>("WheatFarm"), region, 0, ConstructionBarCommandBehaviour.OPEN_FARMS_MENU));
        Assert.Same(field, BuildBuildingMode.instance.currentPrefab);
        TestPlayer.Click(farm.tile, 2, 1);
        Assert.False(BuildBuildingMode.instance.enabled);
        TestPlayer.ClickButton(PlayedGame.OpenTab(farm, "Recipe").transform, "AddModule");
        TestPlayer.Run(2);
        Assert.True(BuildBuildingMode.instance.enabled);
        Assert.Same(field, BuildBuildingMode.instance.currentPrefab);
        Assert.Same(farm, BuildBuildingMode.instance.context.hub);
        TestPlayer.Click(TestPlayer.FindSpot(field, region, BuildBuildingMode.instance.rotation, 0, null, BuildBuildingMode.instance.context));
        Assert.Single(farm.GetComponent<ModuleOwner>().modules);
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }

    /// <summary>Corner heights in a rectangle of corners, by corner index.</summary>
    static Dictionary<int, byte> Corners(int x0, int y0, int x1, int y1)
    {
      var heights = new Dictionary<int, byte>();
      for (int cy = y0; cy <= y1; cy++)
        for (int cx = x0; cx <= x1; cx++)
          heights[TileEdge.GetIndex(cx, cy)] = World.Height.GetEdgeHeight(TileEdge.GetIndex(cx, cy));
      return heights;
    }

    /// <summary>The first tile of a 4 x 4 area of the region (hilly, or any) with nothing on it or near it.</summary>
    static int FreeArea(Region region, bool hilly)
    {
      bool Free(int tx, int ty) => Tile.IsValid(tx, ty) && RegionManager.instance.GetRegionByTile(Tile.GetIndex(tx, ty)) == region
        && !World.Block.IsBlocked(Tile.GetIndex(tx, ty), BlockReason.CantTerraform | BlockReason.Water) && !ConnectivityNetworks.Road.At(Tile.GetIndex(tx, ty));
      return region.tiles.First(t =>
      {
        Tile.GetCoordinates(t, out int ax, out int ay);
        return (!hilly || Corners(ax + 1, ay + 1, ax + 3, ay + 3).Values.Distinct().Count() > 1)
          && Enumerable.Range(-3, 10).All(d => Enumerable.Range(-3, 10).All(e => Free(ax + d, ay + e)));
      });
    }

    [Fact]
    public void RaisingADraggedAreaFollowsThePointerUpTheScreenAndChargesEveryHeightLevelMoved()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        int area = FreeArea(region, false);
        Tile.GetCoordinates(area, out int x, out int y);
        var before = Corners(x - 6, y - 6, x + 9, y + 9);
        double money = TestPlayer.Money(Player.humanPlayer);

        // The dragged area is picked; then the pointer, moved up the screen, lifts it, and a click raises it there.
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU, "RaiseLower");
        TestPlayer.Drag(area, Tile.GetIndex(x + 3, y + 3), 3);
        Assert.Equal(before, Corners(x - 6, y - 6, x + 9, y + 9));
        Input.MovePointer(Input.mousePosition + new Vector3(0, 200));
        TestPlayer.Run(3);
        Input.PressMouseButton(0, true);
        TestPlayer.Run(1);
        Input.PressMouseButton(0, false);
        TestPlayer.Run(3);

        var after = Corners(x - 6, y - 6, x + 9, y + 9);
        Assert.All(before.Keys, c => Assert.True(after[c] >= before[c]));
        int moved = before.Keys.Sum(c => after[c] - before[c]);
        Assert.True(moved > 0);
        Assert.Equal(money - moved * TerraformingEditMode.instance.terraformCostPerHeightUnit, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void RaisingADraggedAreaHigherThanThePlayerCanPayForRaisesItAsHighAsTheMoneyReaches()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        int area = FreeArea(region, false);
        Tile.GetCoordinates(area, out int x, out int y);
        var before = Corners(x - 6, y - 6, x + 9, y + 9);
        // Money for a level of the dragged corners, not for two (with their neighbours).
        MoneyManager.instance.SetRawBalance(Player.humanPlayer.money, 20 * TerraformingEditMode.instance.terraformCostPerHeightUnit);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU, "RaiseLower");
        TestPlayer.Drag(area, Tile.GetIndex(x + 3, y + 3), 3);
        Input.MovePointer(Input.mousePosition + new Vector3(0, 400));
        TestPlayer.Run(10);
        Input.PressMouseButton(0, true);
        TestPlayer.Run(1);
        Input.PressMouseButton(0, false);
        TestPlayer.Until(() => before.Keys.Any(c => Corners(x - 6, y - 6, x + 9, y + 9)[c] > before[c]), 10);

        var after = Corners(x - 6, y - 6, x + 9, y + 9);
        Assert.All(before.Keys, c => Assert.InRange(after[c] - before[c], 0, 1));
        Assert.Contains(before.Keys, c => after[c] > before[c]);
        Assert.InRange(TestPlayer.Money(Player.humanPlayer), 0, 20 * TerraformingEditMode.instance.terraformCostPerHeightUnit);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void FlatteningADraggedAreaLevelsItAndChargesEveryHeightLevelMoved()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        int area = FreeArea(region, true);
        Tile.GetCoordinates(area, out int x, out int y);
        var before = Corners(x - 6, y - 6, x + 9, y + 9);
        double money = TestPlayer.Money(Player.humanPlayer);

        Assert.False(TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU, "Flatten").isLocked);
        TestPlayer.Drag(area, Tile.GetIndex(x + 3, y + 3), 3);

        var after = Corners(x - 6, y - 6, x + 9, y + 9);
        // The dragged corners (from a corner of the first tile to one of the last) take the height of the first one.
        Assert.Single(Corners(x + 1, y + 1, x + 3, y + 3).Values.Distinct());
        int moved = before.Keys.Sum(c => System.Math.Abs(after[c] - before[c]));
        Assert.True(moved > 0);
        Assert.Equal(money - moved * TerraformingEditMode.instance.terraformCostPerHeightUnit, TestPlayer.Money(Player.humanPlayer));
        Assert.True(TerraformingEditMode.instance.enabled);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void PaintingResourceNodesPlacesThemOnFreeTilesOfTheHeldRegionsAtTheirPrice()
    {
      TestPlayer.StartGame();
      try
      {
        // The held region reaches the map's east edge, and the node goes on its tile nearest that edge (the brush cut short).
        bool East(int t) => t % World.Size == World.Size - 1;
        Region region = TestPlayer.PlaceHq(RegionManager.instance.regions.Where(r => r.tiles.Any(East)).OrderByDescending(r => r.tiles.count).First()).region;
        var action = PlayedGame.Asset<TerraformingAction>("IronOre");
        int free = region.tiles.Where(t => BuildingManager.instance.CanBuild(t) && !ConnectivityNetworks.Road.At(t) && !World.ResourceNodes.resourceNodes[t]
          && ResourceRespawnManager.instance.resourceSpawner.CanPlaceResource(t, false, false)).OrderByDescending(t => t % World.Size).First();
        int other = RegionManager.instance.regions.First(r => r != region).tiles.First(t => BuildingManager.instance.CanBuild(t) && !World.ResourceNodes.resourceNodes[t]);
        double money = TestPlayer.Money(Player.humanPlayer);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU, "IronOre");
        TestPlayer.Click(free, 5);
        TestPlayer.Click(other, 5);

        ResourceNode node = World.ResourceNodes.resourceNodes[free];
        Assert.NotNull(node);
        Assert.Equal(action.node.resourceProduct, node.resourceProduct);
        Assert.Null(World.ResourceNodes.resourceNodes[other]);
        Assert.Equal(money - action.node.buildCost, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void WithTerraformingOffTheToolIsGoneAndItsEntriesLocked()
    {
      TestPlayer.StartGame(terraforming: "Off");
      try
      {
        Assert.False(GameParametersManager.instance.difficulty.terraforming);
        Assert.Null(TerraformingEditMode.instance);
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Command(ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU);
        List<IConstructionBarMenuEntry> entries = TestPlayer.Bar.menu.groups.SelectMany(g => g.entries).ToList();
        Assert.True(entries.Single(e => e.name == "Flatten").isLocked);
        // Resource nodes are still painted.
        Assert.False(entries.Single(e => e.name == "IronOre").isLocked);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// A game of production, transport and trade as the player plays it: a new career game from the menu (128 tiles,
  /// seed 42, no competitor), buildings placed beside the towns' roads, windows opened by clicking buildings, days run.
  /// </summary>
  internal static class PlayedGame
  {
    /// <summary>Starts the game and runs frames until its calendar is set (it starts paused).</summary>
    internal static void NewGame()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      // A career game grants the player only the headquarters' region; the test grants them every region's permit
      // (the towns' roads lie in several).
      PermitManager.instance.GrantAllPermitsToPlayer();
      // The frame in which what the towns built first wakes up (Start).
      Engine.Step();
    }

    internal static T Asset<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

    /// <summary>
    /// The nearest tile to another where the prefab fits (every one of its placement rules; a module within its hub's
    /// range) with its road connection on a road tile, or (offRoad) with no road next to it; and (also) where the caller's
    /// own condition holds.
    /// </summary>
    internal static (int tile, Direction rotation) FindSpot(Building prefab, int near, Building hub = null, bool offRoad = false, Func<int, Direction, bool> also = null)
    {
      var road = ConnectivityNetworks.Road.realityLayer;
      var context = new PlacementContext { hub = hub };
      var affected = new List<int>();
      var connections = new List<int>();
      Tile.GetCoordinates(near, out int cx, out int cy);
      for (int r = 1; r < 30; r++)
        for (int x = cx - r; x <= cx + r; x++)
          for (int y = cy - r; y <= cy + r; y++)
          {
            if (Math.Max(Math.Abs(x - cx), Math.Abs(y - cy)) != r || !Tile.IsValid(x, y)) continue;
            int tile = Tile.GetIndex(x, y);
            foreach (Direction rotation in new[] { Direction.South, Direction.West, Direction.North, Direction.East })
            {
              affected.Clear();
              connections.Clear();
              prefab.topology.GetAffectedTiles(tile, rotation, affected);
              prefab.topology.GetConnectionTiles(connections, tile, rotation);
              if (affected.Any(t => t < 0 || road.At(t)) || connections.Any(t => t < 0)) continue;
              if (also != null && !also(tile, rotation)) continue;
              if (offRoad ? connections.Any(t => Enumerable.Range(0, 4).Select(d => Tile.Move(t, d)).Any(n => n < 0 || road.At(n))) : !connections.All(t => road.At(t))) continue;
              if (prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, context, tile, rotation, affected) == BuildingValidationResponse.VALID)
                return (tile, rotation);
            }
          }
      throw new InvalidOperationException($"No place for {prefab.name}");
    }

    /// <summary>The tile of the iron ore nearest to a road: a mine beside the road reaches the deposit with its shafts.</summary>
    internal static int IronOreByARoad()
    {
      List<int> roads = ConnectivityNetworks.Road.realityLayer.GetAllTiles().ToList();
      return World.instance.resourceNodes.resourceNodes.Where(n => n != null && n.resourceProduct.name == "IronOre")
        .Select(n => Tile.GetIndex(n.transform.position)).OrderBy(t => roads.Min(r => Tile.DistanceSq(t, r))).First();
    }

    /// <summary>Places a building for the player near a tile (a module for its hub), as the building mode does.</summary>
    internal static Building Place(string prefabName, int near, Building hub = null, bool offRoad = false, Func<int, Direction, bool> also = null)
    {
      Building prefab = Asset<Building>(prefabName);
      return Place(prefab, FindSpot(prefab, near, hub, offRoad, also), hub);
    }

    /// <summary>Places a building for the player on a spot found (a module for its hub), as the building mode does.</summary>
    internal static Building Place(Building prefab, (int tile, Direction rotation) spot, Building hub = null)
    {
      Tile.GetCoordinates(spot.tile, out int x, out int y);
      Building building = Building.Create(prefab, x, y, spot.rotation, Player.humanPlayer, hub ? hub.gameObject : null);
      Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
      return building;
    }

    /// <summary>Clicks a building, then the tab of the given name on the tab strip of the window that opens; returns the tab's content.</summary>
    internal static GameObject OpenTab(Building building, string tabName)
    {
      var opener = building.GetComponent<OpenContextBasedUIOnClick>();
      // A building's click opens nothing during a destination's pick and for a tenth of a second after it, the pick's own click.
      Xunit.Assert.True(TestPlayer.Run(100, () => WindowManager.instance.buildingPanelOpeningAllowed));
      opener.Open();
      var panel = opener.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
      BuildingPanelTabViewModel Tab() => TestPlayer.Rows<BuildingPanelTabViewModel>(panel).SingleOrDefault(t => t.name == tabName);
      Xunit.Assert.True(TestPlayer.Run(100, () => Tab() != null));
      TestPlayer.ClickRow(panel, Tab());
      return panel.content.GetComponentsInChildren<BuildingPanelModule>().Single().gameObject;
    }

    /// <summary>
    /// In the building's destinations tab, the button of its first free slot pops up the list of destinations, and the
    /// destination's row there is clicked (first the slot's product, if one is given, among its row's products).
    /// </summary>
    internal static ManualDestinationSlot SendTo(Building origin, Building destination, ProductDefinition product = null)
    {
      GameObject tab = OpenTab(origin, "Destinations");
      var panel = tab.GetComponent<DestinationsPanelViewModel>();
      ManualDestinationSlot slot = panel.slots.First(s => !s.destination);
      Xunit.Assert.True(TestPlayer.Run(100, () => TestPlayer.Rows<ManualDestinationSlot>(tab.transform).Contains(slot)));
      if (product != null)
      {
        var row = tab.GetComponentsInChildren<UI.DataBindings.DataBindingListElement>().Single(r => r.cachedObject == slot);
        Xunit.Assert.True(TestPlayer.Run(100, () => TestPlayer.Rows<ProductDefinition>(row).Contains(product)));
        TestPlayer.ClickRow(row, product);
      }
      TestPlayer.ClickRow(tab.transform, slot, "BeginDestinationSelection");
      BuildingOverviewUI list = panel.destinationSelectionUi;
      BuildingOverviewUI.BuildingViewModel Row() => TestPlayer.Rows<BuildingOverviewUI.BuildingViewModel>(list).FirstOrDefault(b => b.building == destination);
      Xunit.Assert.True(TestPlayer.Run(600, () => Row() != null));
      TestPlayer.ClickRow(list, Row());
      return slot;
    }

    /// <summary>The row of one of the building's slots in its destinations tab, whose list shows a row for each slot.</summary>
    internal static ManualDestinationSlotViewModel SlotRow(Building building, ManualDestinationSlot slot)
    {
      GameObject tab = OpenTab(building, "Destinations");
      Engine.Step();
      return tab.GetComponentsInChildren<ManualDestinationSlotViewModel>().Single(row => row.slot == slot);
    }

    /// <summary>In the building's depots tab, the button that builds the depot of the given name beside it.</summary>
    internal static MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel DepotButton(Building building, string depot, bool click = false)
    {
      GameObject tab = OpenTab(building, "Depots");
      Engine.Step();
      var button = TestPlayer.Rows<MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel>(tab.transform).Single(b => b.prefab.name == depot);
      if (click) TestPlayer.ClickRow(tab.transform, button);
      return button;
    }

    /// <summary>
    /// Plays (at the fastest speed, set on the HUD's time controls, if the game is paused) until the calendar has moved on
    /// by the given days; then pauses the game if asked (the time controls' pause button), as the player does before saving.
    /// </summary>
    internal static void RunDays(int days, bool pause = false)
    {
      GameDate end = TimeManager.instance.today.AddDays(days);
      if (SpeedControls.instance.isPaused) TestPlayer.Speed(2);
      for (int i = 0; i < 100000 && TimeManager.instance.today < end; i++) Engine.Step();
      if (pause && !SpeedControls.instance.isPaused) TestPlayer.ClickButton(TestPlayer.TimeControls(), "Pause");
    }

    /// <summary>
    /// Plays (at the fastest speed, as RunDays, if the game is paused) until the condition holds, or the seconds of
    /// wall-clock time have passed (TestPlayer.Until); true if it held.
    /// </summary>
    internal static bool RunUntil(Func<bool> condition, double seconds = 300)
    {
      if (SpeedControls.instance.isPaused) TestPlayer.Speed(2);
      return TestPlayer.Until(condition, seconds);
    }

    internal static double Expenses(string billCategory, GameDate from) =>
      ((MoneyAgent)Player.humanPlayer.money).GetExpenses(from, TimeManager.instance.today, Asset<MoneyBillCategory>(billCategory));
  }
}

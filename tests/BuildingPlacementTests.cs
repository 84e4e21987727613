using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>A new game on a small map, played by a test through the game's construction bar and build modes.</summary>
  internal static class TestGame
  {
    /// <summary>Starts a new game as the host does (128 tiles, no AI unless asked) and runs frames until its calendar is set.</summary>
    public static void Start(int ai = 0)
    {
      HostStartTests.Start(600);
      var screen = Resources.FindObjectsOfTypeAll<DifficultyScreenViewModel>().Single();
      var choices = new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", ai.ToString() }, { "Rivers", "1" } };
      HostNewGame.Play(screen, "42", false, choices);
      for (int i = 0; i < 600 && !(TimeManager.instance && TimeManager.instance.IsInvoking("NewDay")); i++)
        Engine.Step();
    }

    /// <summary>The player points at a tile and clicks it (pressing the left button for a frame, then releasing it).</summary>
    public static void Click(int tile, int frames = 1)
    {
      Point(tile);
      Input.PressMouseButton(0, true);
      Engine.Step();
      Input.PressMouseButton(0, false);
      for (int i = 0; i < frames; i++) Engine.Step();
    }

    public static void Point(int tile)
    {
      MousePos.tileIndex = tile;
      Tile.GetCoordinates(tile, out MousePos.tileX, out MousePos.tileY);
      MousePos.terrainPos = World.Pos(tile);
    }
  }

  public class BuildingPlacementTests
  {
    [Fact]
    public void Explore()
    {
      TestGame.Start();
      try
      {
        var hqBar = Object.FindObjectOfType<HQConstructionBarUIViewModel>();
        TestGame.Point(Tile.GetIndex(World.Size / 2, World.Size / 2));
        hqBar.StartBuildMode();
        Engine.Step();
        var rot = BuildBuildingMode.instance.rotation;
        var hq = GameData.instance.GetAsset<Building>("Headquarters");
        var validator = hq.GetComponent<BuildingPlacementValidator>();
        var tiles = new List<int>();
        int spot = -1;
        foreach (Region region in RegionManager.instance.regions)
        {
          for (int t = 0; t < World.SizeIndex && spot < 0; t++)
          {
            Tile.GetCoordinates(t, out int x, out int y);
            if (x < 3 || y < 3 || x > World.Size - 4 || y > World.Size - 4 || RegionManager.instance.GetRegionByTile(t) != region) continue;
            tiles.Clear();
            hq.topology.GetAffectedTiles(t, rot, tiles);
            if (validator.ValidatePlacement(hq, Player.humanPlayer, new PlacementContext(), t, rot, tiles) == BuildingValidationResponse.VALID) spot = t;
          }
          if (spot >= 0) break;
        }
        var bm = BuildBuildingMode.instance;
        System.Console.WriteLine($"spot {spot} enabled {bm.enabled} prefab {bm.currentPrefab} rot {bm.rotation} locked {InputManager.IsInputLocked} pay {Player.humanPlayer.Get<IMoneyAgent>().CanPay(0)} falling {typeof(BuildBuildingMode).GetField("isCurrentlyAnimatingFalling", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(bm)}");
        var v = bm.currentVisual.GetComponentInChildren<BuildingPlacementValidator>();
        System.Console.WriteLine($"validator {v} restrictions {v?.restrictions?.Length}");
        TestGame.Click(spot, 120);
        Assert.True(Player.humanPlayer.hqBuilt);
        var hqRegion = Player.humanPlayer.hq.region;
        System.Console.WriteLine($"hq at {Player.humanPlayer.hq.tile} region {hqRegion.regionName} permit {PermitManager.instance.GetPermitOwner(hqRegion)} money {MoneyManager.instance.GetBalance(Player.humanPlayer.money)} mode {BuildBuildingMode.instance.enabled}");
        var park = GameData.instance.GetAsset<Building>("Park");
        TestGame.Point(Tile.GetIndex(World.Size / 2, World.Size / 2));
        new BuildingConstructionBarMenuEntryViewModel(park, null).Invoke();
        Engine.Step();
        rot = BuildBuildingMode.instance.rotation;
        int spot2 = -1;
        var pv = park.GetComponent<BuildingPlacementValidator>();
        foreach (int t in hqRegion.tiles) {
          tiles.Clear();
          park.topology.GetAffectedTiles(t, rot, tiles);
          Tile.GetCoordinates(t, out int x, out int y);
          if (x < 3 || y < 3 || x > World.Size - 4 || y > World.Size - 4) continue;
          if (pv.ValidatePlacement(park, Player.humanPlayer, new PlacementContext(), t, rot, tiles) == BuildingValidationResponse.VALID) { spot2 = t; break; }
        }
        System.Console.WriteLine($"spot2 {spot2}");
        TestGame.Click(spot2, 120);
        System.Console.WriteLine($"park built {BuildingManager.instance.GetBuilding(spot2)} money {MoneyManager.instance.GetBalance(Player.humanPlayer.money)} state {MoneyManager.instance.GetBalance(State.instance.Get<IMoneyAgent>())} canUndo {BuildModeUndo.instance.canUndo} mode {BuildBuildingMode.instance.enabled}");
        BuildModeUndo.instance.UndoLastAction();
        Engine.Step();
        System.Console.WriteLine($"after undo {BuildingManager.instance.GetBuilding(spot2)} money {MoneyManager.instance.GetBalance(Player.humanPlayer.money)}");
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Roads dragged by the player, tunnels, overpasses and the State's connections at the map's border.</summary>
  public class NetworkBuildTests
  {
    static ConnectivityNetworkUiConfig RoadUi => PlayedGame.Asset<ConnectivityNetworkUiConfig>("RoadUi");

    static ConnectivityNetwork Road => RoadUi.network;

    /// <summary>
    /// The first tile of the region from which a straight east-west run of the given length and a north-south run
    /// through its middle lie on free, flat land at one height, with no road.
    /// </summary>
    static int FindCross(Region region, int length)
    {
      bool Free(int x, int y, int height) => Tile.IsValid(x, y) && RegionManager.instance.GetRegionByTile(Tile.GetIndex(x, y)) == region
        && BuildingManager.instance.CanBuild(Tile.GetIndex(x, y)) && !Road.At(Tile.GetIndex(x, y))
        && World.Height.GetEdgeMaxHeight(Tile.GetIndex(x, y)) == height;
      return region.tiles.First(t =>
      {
        Tile.GetCoordinates(t, out int x, out int y);
        int height = World.Height.GetEdgeMaxHeight(t);
        return Enumerable.Range(0, length).All(d => Free(x + d, y, height) && Free(x + length / 2, y + d - length / 2, height));
      });
    }

    [Fact]
    public void ARoadDraggedFromTheConstructionBarIsThePlayersAndOnlyItsNewTilesArePaid()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        int start = FindCross(region, 8);
        int end = RailTests.At(start, 7, 0);
        double money = TestPlayer.Money(Player.humanPlayer);

        // The networks menu's key opens it, with the road in it.
        SavegameTests.PressKey("NetworksMenu");
        Assert.True(TestPlayer.Bar.menu.isOpen);
        TestPlayer.Entry("Road");
        Assert.True(BuildModeConnectivityNetwork.instance.enabled);
        TestPlayer.Drag(start, end);

        for (int d = 0; d < 8; d++)
        {
          Assert.True(Road.At(RailTests.At(start, d, 0)));
          Assert.Same(Player.humanPlayer, Road.realityLayer.GetOwner(RailTests.At(start, d, 0)));
        }
        Assert.False(Road.At(RailTests.At(start, 8, 0)));
        // Each new tile costs its connection cost for each of its four directions.
        Assert.Equal(money - 8 * 4 * Road.realityLayer.connectionCost, TestPlayer.Money(Player.humanPlayer));
        Assert.True(BuildModeConnectivityNetwork.instance.enabled);

        // Dragging over the road that stands costs nothing more.
        TestPlayer.Drag(end, start);
        Assert.Equal(money - 320, TestPlayer.Money(Player.humanPlayer));

        // A right click leaves the mode; the key now goes straight back to building roads.
        TestPlayer.Click(start, 2, 1);
        Assert.False(BuildModeConnectivityNetwork.instance.enabled);
        SavegameTests.PressKey("NetworksMenu");
        Assert.True(BuildModeConnectivityNetwork.instance.enabled);
        Assert.Same(Road, BuildModeConnectivityNetwork.instance.network);
        Assert.False(TestPlayer.Bar.menu.isOpen);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void NoRoadIsBuiltToABuildingOrWithoutTheMoneyForIt()
    {
      TestPlayer.StartGame();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        int start = FindCross(hq.region, 8);
        int tiles = Enumerable.Range(0, World.SizeIndex).Count(Road.At);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Road");
        TestPlayer.Drag(start, hq.tile);
        Assert.Equal(tiles, Enumerable.Range(0, World.SizeIndex).Count(Road.At));

        MoneyManager.instance.EasyMoneySend(Player.humanPlayer.money, State.instance.money, TestPlayer.Money(Player.humanPlayer) - 100, MoneyManager.instance.cheatCategory);
        TestPlayer.Drag(start, RailTests.At(start, 7, 0));
        Assert.Equal(tiles, Enumerable.Range(0, World.SizeIndex).Count(Road.At));
        Assert.Equal(100, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ATunnelIsBuiltThroughAHillFromEitherEntranceAndPaidForItsLength()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        var tunnels = WormholeManager.instance.wormholes.GetSafe(WormholeType.TUNNEL);
        // The first of the region whose approaches, behind its two ends, take a road.
        int entrance = tunnels.Keys.First(t => RegionManager.instance.GetRegionByTile(t) == region
          && !World.Block.IsBlocked(Tile.Move(t, Tile.GetDirectionNonAdjacent(tunnels[t], t)), Road.checkBlockMask)
          && !World.Block.IsBlocked(Tile.Move(tunnels[t], Tile.GetDirectionNonAdjacent(t, tunnels[t])), Road.checkBlockMask));
        int exit = tunnels[entrance];
        var module = Road.realityLayer.GetModule<TunnelBridgeModule>();
        double money = TestPlayer.Money(Player.humanPlayer);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU, "Road tunnel");
        // Not an entrance: nothing is built.
        TestPlayer.Click(RailTests.At(entrance, 1, 1), 2);
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
        TestPlayer.Click(entrance, 2);

        Assert.True(module.TryGetBridgeOrTunnelExit(entrance, out int builtExit));
        Assert.Equal(exit, builtExit);
        Assert.True(Road.At(entrance) && Road.At(exit));
        int length = Tile.AxisDistance(entrance, exit);
        // The four road tiles (the approaches and the entrances) and the tunnel's base and length.
        Assert.Equal(money - 4 * 40 - module.tunnelBaseCost - length * module.tunnelTileCost, TestPlayer.Money(Player.humanPlayer));
        int inside = Tile.Move(entrance, Tile.GetDirectionNonAdjacent(entrance, exit));
        Assert.True(World.Block.IsBlocked(inside, BlockReason.Underground));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AnOverpassIsBuiltAcrossARoadButNotAlongIt()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        int west = FindCross(region, 7);
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Road");
        TestPlayer.Drag(RailTests.At(west, 3, -3), RailTests.At(west, 3, 3));
        var module = Road.realityLayer.GetModule<TunnelBridgeModule>();
        double money = TestPlayer.Money(Player.humanPlayer);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU, "Road bridge");
        Assert.True(BuildModeOverPasses.instance.enabled);
        // Along the road: refused.
        TestPlayer.Drag(RailTests.At(west, 3, -3), RailTests.At(west, 3, 3));
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
        // Across it: the ramps one tile in from where the drag starts and ends.
        TestPlayer.Drag(west, RailTests.At(west, 6, 0));

        Assert.True(module.TryGetBridgeExit(RailTests.At(west, 1, 0), out int exit));
        Assert.Equal(RailTests.At(west, 5, 0), exit);
        Assert.Equal(money - 4 * 40 - module.bridgeBaseCost - 4 * module.bridgeTileCost, TestPlayer.Money(Player.humanPlayer));
        // Vehicles drive over the road below, and the road below still runs.
        Assert.True(Road.realityLayer.ValidateVehiclePath(new List<int> { west, RailTests.At(west, 1, 0), RailTests.At(west, 5, 0), RailTests.At(west, 6, 0) }));
        Assert.True(Road.realityLayer.ValidateVehiclePath(new List<int> { RailTests.At(west, 3, -1), RailTests.At(west, 3, 0), RailTests.At(west, 3, 1) }));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AStateConnectionIsAddedAndRemovedOnlyOnTheMapsBorderInTheScenarioEditor()
    {
      HostStartTests.Start(600);
      CampaignAndTutorialTests.StartScenarioEditor("connections", "Money", "1,000,000");
      try
      {
        int border = Enumerable.Range(1, World.Size - 2).Select(x => Tile.GetIndex(x, 0))
          .First(t => !World.Block.IsBlocked(t, BlockReason.CantBuildNetwork) && !Road.At(t));
        int connections = State.instance.stateConnections.count;

        // The networks menu of the scenario editor has the State's connections (an entry without a name).
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "");
        TestPlayer.Click(RailTests.At(border, 0, 1), 2);
        Assert.Equal(connections, State.instance.stateConnections.count);
        TestPlayer.Click(border, 2);

        Assert.Equal(connections + 1, State.instance.stateConnections.count);
        Assert.True(State.instance.TryGetStateConnection(border, out _));
        Assert.True(Road.At(border));
        Assert.Same(State.instance, Road.realityLayer.GetOwner(border));

        TestPlayer.Click(border, 2);
        Assert.Equal(connections, State.instance.stateConnections.count);
        Assert.False(State.instance.TryGetStateConnection(border, out _));
      }
      finally
      {
        Engine.Reset();
        // The editor's setup made the mod that its scenarios are exported to.
        string mod = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.dataPath), "Mods", "ExportedScenarios");
        if (System.IO.Directory.Exists(mod)) System.IO.Directory.Delete(mod, true);
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Rail: track dragged by the player, warehouses' train stations, trains sent from a warehouse's destinations.</summary>
  public class RailTests
  {
    static ConnectivityNetworkUiConfig RailUi => PlayedGame.Asset<ConnectivityNetworkUiConfig>("RailUi");

    static ConnectivityNetwork Rail => RailUi.network;

    static ConnectivityNetwork Road => ConnectivityNetworks.Road;

    /// <summary>The tile at an offset from another, or -1 off the map.</summary>
    internal static int At(int tile, int dx, int dy)
    {
      Tile.GetCoordinates(tile, out int x, out int y);
      return Tile.IsValid(x + dx, y + dy) ? Tile.GetIndex(x + dx, y + dy) : -1;
    }

    /// <summary>
    /// Adds a train station to a warehouse with its panel's button, on the first spot near it where the station fits
    /// with its road connection on a road and its rail connection on free land.
    /// </summary>
    static Building AddStation(Building warehouse)
    {
      Building prefab = PlayedGame.Asset<Building>("TrainStation");
      PlayedGame.DepotButton(warehouse, "TrainStation", click: true);
      Direction rotation = BuildBuildingMode.instance.rotation;
      var affected = new List<int>();
      var road = new List<int>();
      var rail = new List<int>();
      Tile.GetCoordinates(warehouse.tile, out int cx, out int cy);
      for (int r = 1; r < 10; r++)
        for (int x = cx - r; x <= cx + r; x++)
          for (int y = cy - r; y <= cy + r; y++)
          {
            if (Math.Max(Math.Abs(x - cx), Math.Abs(y - cy)) != r || !Tile.IsValid(x, y)) continue;
            int tile = Tile.GetIndex(x, y);
            affected.Clear();
            road.Clear();
            rail.Clear();
            prefab.topology.GetAffectedTiles(tile, rotation, affected);
            prefab.topology.GetConnectionTiles(road, tile, rotation, "Road");
            prefab.topology.GetConnectionTiles(rail, tile, rotation, "Rail");
            if (affected.Any(t => t < 0 || Road.At(t)) || !road.All(t => t >= 0 && Road.At(t))
                || !rail.All(t => t >= 0 && BuildingManager.instance.CanBuild(t) && !Road.At(t))
                || prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, new PlacementContext { hub = warehouse }, tile, rotation, affected) != BuildingValidationResponse.VALID) continue;
            TestPlayer.Click(tile);
            return BuildingManager.instance.GetBuilding(tile);
          }
      throw new InvalidOperationException("No place for a train station");
    }

    static int RailTile(Building station)
    {
      var rail = new List<int>();
      station.topology.GetConnectionTiles(rail, station.tile, (Direction)station.transform.rotation.GetDirection(), "Rail");
      return rail.Single();
    }

    /// <summary>Two warehouses in two towns, each with its train station.</summary>
    static (Building from, Building to, Building stationFrom, Building stationTo) TwoStations()
    {
      var towns = SettlementManager.instance.settlements.ToList();
      Building from = PlayedGame.Place("Warehouse", towns[0].region.center);
      // The fourth town: the second lies across the river (track crosses water only by a bridge, not unlocked at the
      // start), and by the third no station fits within the warehouse's range south of a road.
      Building to = PlayedGame.Place("Warehouse", towns[3].region.center);
      return (from, to, AddStation(from), AddStation(to));
    }

    [Fact]
    public void WheatGoesByTrainOnTrackThePlayerLaidBetweenTwoWarehousesStationsAndTheTripIsPaid()
    {
      PlayedGame.NewGame();
      try
      {
        // Networks are built once the headquarters stands.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var (from, to, stationFrom, stationTo) = TwoStations();
        // A warehouse takes one station: its button no longer builds one.
        Assert.False(PlayedGame.DepotButton(from, "TrainStation").canBuild);
        PlayedGame.DepotButton(from, "TrainStation", click: true);
        Assert.False(BuildBuildingMode.instance.enabled);
        double money = TestPlayer.Money(Player.humanPlayer);

        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Rail");
        Assert.Same(Rail, BuildModeConnectivityNetwork.instance.network);
        TestPlayer.Drag(RailTile(stationFrom), RailTile(stationTo));
        BuildModeConnectivityNetwork.instance.StopMode();
        List<int> track = Enumerable.Range(0, World.SizeIndex).Where(Rail.At).ToList();
        Assert.True(track.Count > Tile.AxisDistance(RailTile(stationFrom), RailTile(stationTo)));
        Assert.All(track, t => Assert.Same(Player.humanPlayer, Rail.realityLayer.GetOwner(t)));
        Assert.True(TestPlayer.Money(Player.humanPlayer) < money);

        from.storage.Put(wheat, 20);
        GameDate start = TimeManager.instance.today;
        // In the warehouse's destinations tab, a slot to the other warehouse; its row: the product, and the train station
        // as the source.
        ManualDestinationSlot slot = PlayedGame.SendTo(from, to, wheat);
        ManualDestinationSlotViewModel row = PlayedGame.SlotRow(from, slot);
        TestPlayer.ClickRow(row, row.sources.Single(s => s.sourceName == "Train Station"));
        Assert.Same(stationFrom.GetComponent<ManualDestinationSource>(), slot.source);

        TestPlayer.Speed(2);
        // The station's train loads the warehouse's wheat into a wagon for each unit and runs along the track.
        Assert.True(TestPlayer.Until(() => VehicleManager.instance.activeVehicles > 0));
        var train = (TrainVehicle)VehicleManager.instance.vehicles.Single();
        Assert.True(TestPlayer.Until(() => train.productStorage.Count(wheat) == 20));
        Assert.Equal(20, train.wagons.count);
        Assert.Equal(0, from.storage.Count(wheat));
        Assert.True(TestPlayer.Until(() => track.Contains(Tile.GetIndex(train.transform.position))));

        Assert.True(TestPlayer.Until(() => to.storage.Count(wheat) == 20));
        Assert.Equal(0, train.wagons.count);
        // The trip is paid under the transport routes bill, as a truck's is.
        Assert.True(PlayedGame.Expenses("TransportRoutes", start) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>A road tile that runs straight north-south with free, flat land at one height for three tiles east and west.</summary>
    static int StraightRoad()
    {
      bool Free(int t, int height) => t >= 0 && BuildingManager.instance.CanBuild(t) && !Road.At(t) && World.Height.GetEdgeMaxHeight(t) == height;
      byte northSouth = Tile.ConnectivitySetDir(Tile.ConnectivitySetDir(0, Direction.North), Direction.South);
      return Enumerable.Range(0, World.SizeIndex).First(t =>
      {
        if (!Road.At(t) || Road.realityLayer.GetConnectivity(t) != northSouth) return false;
        int height = World.Height.GetEdgeMaxHeight(t);
        return Enumerable.Range(-3, 7).All(dy => Enumerable.Range(1, 3).All(dx => Free(At(t, dx, dy), height) && Free(At(t, -dx, dy), height)))
          && Road.At(At(t, 0, -1)) && Road.At(At(t, 0, 1));
      });
    }

    [Fact]
    public void TrackCrossesARoadOnlySquarelyWhereverThePlayerDragsItAndTheRoadStillRuns()
    {
      PlayedGame.NewGame();
      try
      {
        // Networks are built once the headquarters stands.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        int road = StraightRoad();
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Rail");
        // Straight across, diagonally across, and from the road along it.
        TestPlayer.Drag(At(road, -3, 0), At(road, 3, 0));
        TestPlayer.Drag(At(road, -3, -3), At(road, 3, 3));
        TestPlayer.Drag(At(road, 0, -1), At(road, 0, 1));

        Assert.True(Rail.At(road) && Rail.At(At(road, -3, -3)) && Rail.At(At(road, 3, 3)));
        List<int> crossings = Enumerable.Range(0, World.SizeIndex).Where(t => Rail.At(t) && Road.At(t)).ToList();
        Assert.Contains(road, crossings);
        // Where the track meets the road it crosses it at a right angle: no diagonal, no link along the road.
        Assert.All(crossings, t =>
        {
          byte rail = Rail.realityLayer.GetConnectivity(t);
          Assert.True(rail < 0b0001_0000 && (rail & Road.realityLayer.GetConnectivity(t)) == 0);
        });
        Assert.True(Road.realityLayer.ValidateVehiclePath(new List<int> { At(road, 0, -1), road, At(road, 0, 1) }));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheTrackBetweenTwoJunctionsIsOneSignalBlockThatTrainsPassBothWays()
    {
      PlayedGame.NewGame();
      try
      {
        // Networks are built once the headquarters stands.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        bool Free(int t, int height) => t >= 0 && BuildingManager.instance.CanBuild(t) && !Road.At(t) && World.Height.GetEdgeMaxHeight(t) == height;
        int west = Enumerable.Range(0, World.SizeIndex).First(t =>
          Free(t, World.Height.GetEdgeMaxHeight(t)) && Enumerable.Range(0, 13).All(dx => Enumerable.Range(-3, 4).All(dy => Free(At(t, dx, dy), World.Height.GetEdgeMaxHeight(t)))));
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Rail");
        // A line with two spurs off it: two junctions.
        TestPlayer.Drag(west, At(west, 12, 0));
        TestPlayer.Drag(At(west, 3, 0), At(west, 3, -3));
        TestPlayer.Drag(At(west, 9, 0), At(west, 9, -3));

        var signals = Rail.realityLayer.GetComponent<SignalingModule>();
        SignalBlock block = signals.GetSignalBlockAt(At(west, 6, 0));
        Assert.NotNull(block);
        Assert.Equal(new[] { At(west, 3, 0), At(west, 9, 0) }, block.intersections.OrderBy(t => t));
        Assert.Equal(Enumerable.Range(4, 5).Select(dx => At(west, dx, 0)), block.tiles.OrderBy(t => t));
        Assert.All(block.tiles, t => Assert.Same(block, signals.GetSignalBlockAt(t)));
        Assert.Equal(SignalState.ALL_PASS, block.signalState);
        // Runs that end in a dead end make no block.
        Assert.Null(signals.GetSignalBlockAt(At(west, 1, 0)));
        Assert.Null(signals.GetSignalBlockAt(At(west, 3, -2)));
        // An open block lets trains into it, through it and out of it either way.
        for (int dx = 2; dx < 10; dx++)
        {
          Assert.Equal(10, Rail.realityLayer.GetVehiclePathfinderCost(At(west, dx, 0), At(west, dx + 1, 0)));
          Assert.Equal(10, Rail.realityLayer.GetVehiclePathfinderCost(At(west, dx + 1, 0), At(west, dx, 0)));
        }

        // A second line beside the block, between the two spurs, and a link from the middle of the block straight to it:
        // each end of the link becomes a junction, and each block splits in two there.
        TestPlayer.Drag(At(west, 3, -1), At(west, 9, -1));
        Assert.NotNull(signals.GetSignalBlockAt(At(west, 6, -1)));
        TestPlayer.Drag(At(west, 6, 0), At(west, 6, -1));
        for (int dy = -1; dy < 1; dy++)
        {
          Assert.Null(signals.GetSignalBlockAt(At(west, 6, dy)));
          Assert.Equal(new[] { At(west, 3, dy), At(west, 6, dy) }, signals.GetSignalBlockAt(At(west, 5, dy)).intersections.OrderBy(t => t));
          Assert.Equal(new[] { At(west, 6, dy), At(west, 9, dy) }, signals.GetSignalBlockAt(At(west, 7, dy)).intersections.OrderBy(t => t));
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TrackThatMeetsTwoJunctionsFromTheSideIsOneSignalBlock()
    {
      PlayedGame.NewGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        bool Free(int t, int height) => t >= 0 && BuildingManager.instance.CanBuild(t) && !Road.At(t) && World.Height.GetEdgeMaxHeight(t) == height;
        int west = Enumerable.Range(0, World.SizeIndex).First(t =>
          Free(t, World.Height.GetEdgeMaxHeight(t)) && Enumerable.Range(0, 7).All(dx => Enumerable.Range(-3, 4).All(dy => Free(At(t, dx, dy), World.Height.GetEdgeMaxHeight(t)))));
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Rail");
        // Two lines and a track between them that joins each from its side: no train turns from it onto a line squarely.
        TestPlayer.Drag(west, At(west, 6, 0));
        TestPlayer.Drag(At(west, 0, -3), At(west, 6, -3));
        TestPlayer.Drag(At(west, 3, 0), At(west, 3, -3));

        SignalBlock block = Rail.realityLayer.GetComponent<SignalingModule>().GetSignalBlockAt(At(west, 3, -1));
        Assert.NotNull(block);
        Assert.Equal(new[] { At(west, 3, -3), At(west, 3, 0) }, block.intersections.OrderBy(t => t));
        Assert.Equal(new[] { At(west, 3, -2), At(west, 3, -1) }, block.tiles.OrderBy(t => t));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

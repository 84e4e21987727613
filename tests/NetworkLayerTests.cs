/*
 * Unit tests of a road ConnectivityNetworkLayer, built without a running game. TestRoad builds a
 * minimal world and a road network the way the network prefabs are put together, attaches the
 * requested modules, and offers T to turn (x, y) into the tile indices that the paths and expected
 * values use. The bridge tests share BridgePath, whose ramps at (2,5) and (6,5) span a three-tile
 * gap, and check its cost, vehicle paths, removal and a save round trip. The one-way tests check
 * driving direction on a plain road and on a bridge.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests {
  /// <summary>A road layer on a 32 x 32 world (one region), built as the network prefabs build it, with the modules under test.</summary>
  internal static class TestRoad {
    /// <summary>
    /// One region 32 tiles a side; every coordinate the tests use lies inside it.
    /// </summary>
    public const int Size = 32;

    public static int T(int x, int y) => Tile.GetIndex(x, y);

    /// <summary>
    /// Resets the engine first, so each call starts from an empty engine. The save test calls it
    /// twice, the second time to get a fresh module to load into.
    /// </summary>
    public static ConnectivityNetworkLayer Create(params System.Type[] modules) {
      Engine.Reset();
      var worldObject = new GameObject("World");
      var world = worldObject.AddComponent<World>();
      worldObject.AddComponent<WorldBlock>();
      worldObject.AddComponent<WorldNetworks>();
      world.size = Size;
      world.PrepareWorld();
      new GameObject("Demolish").AddComponent<DemolishManager>();

      // Set up inactive, as a network prefab is, and woken as a whole.
      var networkObject = new GameObject("Road");
      // The network object stays inactive while its children and components are added, so they all
      // wake together when it is activated below.
      networkObject.SetActive(false);
      var network = networkObject.AddComponent<ConnectivityNetwork>();
      network.networkName = "Road";
      var layerObject = new GameObject("Reality");
      layerObject.transform.SetParent(networkObject.transform);
      var viz = layerObject.AddComponent<ConnectivityNetworkLayerVisualizations>();
      viz.visualizationConnectivityConcatLayers = new ConnectivityNetworkLayer[0];
      viz.visualizationSuppressors = new ConnectivityNetworkLayer[0];
      viz.suppressVisualizationErrors = true;
      var layer = layerObject.AddComponent<ConnectivityNetworkLayer>();
      layer.triggerTileUpdate = false;
      foreach (var module in modules) layerObject.AddComponent(module);
      network.realityLayer = layer;
      networkObject.SetActive(true);
      // Initialize runs only after activation and after network.realityLayer points at this layer.
      layer.Initialize(null);
      return layer;
    }

    /// <summary>Approach, first ramp, second ramp, departure: a bridge over (3,5) to (5,5).</summary>
    public static List<int> BridgePath() => new List<int> { T(1, 5), T(2, 5), T(6, 5), T(7, 5) };

    /// <summary>
    /// Returns a reversed copy and leaves the caller's list untouched, so one test can drive both
    /// directions of the same path.
    /// </summary>
    public static List<int> Reversed(List<int> path) {
      var reversed = new List<int>(path);
      reversed.Reverse();
      return reversed;
    }
  }

  /// <summary>Bridges of a road layer (TunnelBridgeModule): placing, driving across, pricing, removing, saving.</summary>
  public class TunnelBridgeModuleTests {
    [Fact]
    public void APathWithAGapIsJoinedByABridgeThatVehiclesDriveAcross() {
      var layer = TestRoad.Create(typeof(TunnelBridgeModule));
      var bridges = layer.GetModule<TunnelBridgeModule>();
      bridges.bridgeBaseCost = 100;
      bridges.bridgeTileCost = 10;
      var path = TestRoad.BridgePath();

      // Only the span that does not stand yet is charged: base cost plus 4 tiles of length.
      Assert.Equal(140, bridges.GetPathCost(path));
      layer.PlacePath(path, null);
      Assert.Equal(0, bridges.GetPathCost(path));

      // (2,5) is the entrance, and asking for the exit of the far ramp (6,5) gives back (2,5).
      Assert.True(bridges.HasBridgeEntrance(TestRoad.T(2, 5)));
      Assert.True(bridges.TryGetBridgeExit(TestRoad.T(6, 5), out int exit));
      Assert.Equal(TestRoad.T(2, 5), exit);
      // Any tile under the span, here (4,5), maps to the pair of ramps as an Int2.
      Assert.True(bridges.TryGetBridgeBySegment(TestRoad.T(4, 5), out Int2 ramps));
      Assert.Equal(new Int2(TestRoad.T(2, 5), TestRoad.T(6, 5)), ramps);
      // The tiles under the bridge belong to the road; a tile beside it does not.
      Assert.True(layer.At(TestRoad.T(4, 5)));
      Assert.False(layer.At(TestRoad.T(4, 6)));
      // (4,7)–(4,9) stays off row 5 and crosses nothing. (4,3)–(4,7) passes row 5 at x = 4, under
      // the span.
      Assert.False(bridges.IntersectsAnyBridge(TestRoad.T(4, 7), TestRoad.T(4, 9)));
      Assert.True(bridges.IntersectsAnyBridge(TestRoad.T(4, 3), TestRoad.T(4, 7)));

      // Vehicles jump from ramp to ramp in both directions, at ten per tile of length.
      Assert.True(layer.ValidateVehiclePath(path));
      Assert.True(layer.ValidateVehiclePath(TestRoad.Reversed(path)));
      // 40 = 10 × the 4 tiles from (2,5) to (6,5).
      Assert.Equal(40, layer.GetVehiclePathfinderCost(TestRoad.T(2, 5), TestRoad.T(6, 5)));
      // A step from a ramp to a tile in the middle of the span is not a valid vehicle move.
      Assert.False(layer.ValidateVehiclePath(new List<int> { TestRoad.T(2, 5), TestRoad.T(5, 5) }));
    }

    [Fact]
    public void RemovingARampRemovesTheWholeBridgeButRemovingTheRoadBelowItDoesNot() {
      var layer = TestRoad.Create(typeof(TunnelBridgeModule));
      var bridges = layer.GetModule<TunnelBridgeModule>();
      var path = TestRoad.BridgePath();
      layer.PlacePath(path, null);
      // A second road crosses under the bridge through (4,5), so the first Remove below targets
      // the road beneath the span.
      layer.PlacePath(new List<int> { TestRoad.T(4, 4), TestRoad.T(4, 5), TestRoad.T(4, 6) }, null);

      // Removing (4,5) leaves the bridge standing and the tile in the layer, so the bridge path
      // still validates.
      layer.Remove(TestRoad.T(4, 5));
      Assert.True(bridges.HasBridgeEntrance(TestRoad.T(2, 5)));
      Assert.True(layer.At(TestRoad.T(4, 5)));
      Assert.True(layer.ValidateVehiclePath(path));

      // Removing the far ramp takes the whole bridge. (2,5) loses its entrance but stays as road,
      // and (4,5) leaves the layer.
      layer.Remove(TestRoad.T(6, 5));

      Assert.False(bridges.HasBridgeOrTunnelEntrance(TestRoad.T(2, 5)));
      Assert.False(layer.At(TestRoad.T(4, 5)));
      Assert.True(layer.At(TestRoad.T(2, 5)));
      Assert.False(layer.ValidateVehiclePath(path));
    }

    [Fact]
    public void BridgesComeBackFromTheSavedModuleData() {
      var layer = TestRoad.Create(typeof(TunnelBridgeModule));
      layer.PlacePath(TestRoad.BridgePath(), null);
      var stream = new MemoryStream();
      // Only the module's data is written, so the loaded module is checked through its own
      // lookups.
      layer.GetModule<TunnelBridgeModule>().Serialize(new BinaryWriter(stream));

      // A fresh world and layer. The stream is rewound and read into its module.
      var loaded = TestRoad.Create(typeof(TunnelBridgeModule)).GetModule<TunnelBridgeModule>();
      stream.Position = 0;
      loaded.Deserialize(new BinaryReader(stream));

      Assert.True(loaded.TryGetBridgeExit(TestRoad.T(2, 5), out int exit));
      Assert.Equal(TestRoad.T(6, 5), exit);
      // loaded.Get reports true for the tile under the span.
      Assert.True(loaded.Get(TestRoad.T(4, 5)));
    }
  }

  /// <summary>One-way roads (OneWayTraversabilityModule): a one-way path is driven from its first tile to its last only.</summary>
  public class OneWayTraversabilityModuleTests {
    [Fact]
    public void AOneWayRoadIsOnlyDrivenInItsDirectionUntilItIsMadeTwoWay() {
      var layer = TestRoad.Create(typeof(OneWayTraversabilityModule));
      var oneWay = layer.GetModule<OneWayTraversabilityModule>();
      var path = new List<int> { TestRoad.T(1, 2), TestRoad.T(2, 2), TestRoad.T(3, 2), TestRoad.T(4, 2) };
      layer.PlacePath(path, null);

      // The direction follows the order of the list, from its first tile to its last.
      oneWay.MakePathOneWay(path, null);

      Assert.True(oneWay.IsOneWayTile(TestRoad.T(3, 2)));
      Assert.True(layer.ValidateVehiclePath(path));
      Assert.False(layer.ValidateVehiclePath(TestRoad.Reversed(path)));
      // Against the flow the pathfinder cost is int.MaxValue. Along the flow it is any other
      // value.
      Assert.Equal(int.MaxValue, layer.GetVehiclePathfinderCost(TestRoad.T(3, 2), TestRoad.T(2, 2)));
      Assert.NotEqual(int.MaxValue, layer.GetVehiclePathfinderCost(TestRoad.T(2, 2), TestRoad.T(3, 2)));

      // Dragging the other way turns the road round.
      oneWay.MakePathOneWay(TestRoad.Reversed(path), null);
      Assert.True(layer.ValidateVehiclePath(TestRoad.Reversed(path)));
      Assert.False(layer.ValidateVehiclePath(path));

      // MakePathTwoWay clears the flag, so both directions validate again.
      oneWay.MakePathTwoWay(path, null);
      Assert.False(oneWay.IsOneWayTile(TestRoad.T(3, 2)));
      Assert.True(layer.ValidateVehiclePath(path));
      Assert.True(layer.ValidateVehiclePath(TestRoad.Reversed(path)));
    }

    [Fact]
    public void AOneWayBridgeIsOnlyCrossedInItsDirection() {
      var layer = TestRoad.Create(typeof(TunnelBridgeModule), typeof(OneWayTraversabilityModule));
      var path = TestRoad.BridgePath();
      layer.PlacePath(path, null);

      // Here MakePathOneWay is called on the layer rather than on the module, and it reaches the
      // tiles under the span.
      layer.MakePathOneWay(path, null);

      Assert.True(layer.ValidateVehiclePath(path));
      Assert.False(layer.ValidateVehiclePath(TestRoad.Reversed(path)));
      // The tile under the span is checked on BRIDGE_LAYER, through the overload that takes a
      // layer.
      Assert.True(layer.GetModule<OneWayTraversabilityModule>().IsOneWayTile(TestRoad.T(4, 5), TunnelBridgeModule.BRIDGE_LAYER));
    }
  }
}

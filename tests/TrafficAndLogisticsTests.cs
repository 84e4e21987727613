/*
 * Unit tests of traffic and logistics pieces on the bare road world that TestRoad builds. They
 * cover how TrafficManager turns a truck's path points into per-tile quadrant locks and layers,
 * how a SignalBlock orients its flow and survives a save, how StatePathfinder protects the tiles
 * of its connections, and how a LogisticTicketManager handle completes and is invalidated once it
 * is returned.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests {
  /// <summary>Truck locking (TrafficManager): which tile quadrants, on which traffic layer, a truck's path reserves.</summary>
  public class TrafficManagerTests {
    /// <summary>
    /// TestRoad.Create with no modules is called only for the world and tile grid it sets up.
    /// </summary>
    private static TrafficManager CreateTraffic() {
      TestRoad.Create();
      return new GameObject("Traffic").AddComponent<TrafficManager>();
    }

    [Fact]
    public void EachTileOfAPathLocksTheQuadrantsItsPointsPassThrough() {
      var traffic = CreateTraffic();
      var points = new List<Vector3> {
        new Vector3(1.25f, 0, 1.1f), new Vector3(0.75f, 0, 1.1f), new Vector3(1.75f, 0, 0.9f), new Vector3(2f, 0, 0.75f)
      };
      // The list starts with one entry yet ends with exactly two, one per tile touched, so its
      // earlier contents do not add to the result.
      var lockInfo = new List<LockInfo> { new LockInfo() };

      // The first two points, at z 1.1, fall in tile (1,1) and mark its two northern quadrants.
      // The last two, at z below 1, fall in tile (2,1) and mark its two southern ones.
      traffic.CalculatePathQuadrants(new ReadOnlyList<Vector3>(points), lockInfo);

      Assert.Equal(2, lockInfo.Count);
      Assert.Equal(TestRoad.T(1, 1), lockInfo[0].tile);
      Assert.Equal((byte) (LockingQuadrantProvider.Quadrant.NorthEast | LockingQuadrantProvider.Quadrant.NorthWest), lockInfo[0].quadrants);
      Assert.Equal(TestRoad.T(2, 1), lockInfo[1].tile);
      Assert.Equal((byte) (LockingQuadrantProvider.Quadrant.SouthWest | LockingQuadrantProvider.Quadrant.SouthEast), lockInfo[1].quadrants);
      // With no bridge, the lock is on the ground layer.
      Assert.Equal(TunnelBridgeModule.GROUND_LAYER, lockInfo[1].layer);
    }

    [Fact]
    public void TilesUnderABridgeLockOnTheBridgeLayer() {
      var traffic = CreateTraffic();
      var waypoints = new WaypointPath();
      for (int x = 1; x <= 4; x++) waypoints.Add(new Vector3(x, 0, 1.25f));
      var lockInfo = new List<LockInfo>();

      // Only (1,1) and (4,1) are given as the path's tiles. The two waypoint tiles between them
      // lock on layer 1 and the ends lock on 0, one entry for each x from 1 to 4.
      traffic.CalculatePathQuadrants(waypoints, new List<int> { TestRoad.T(1, 1), TestRoad.T(4, 1) }, null, lockInfo);

      Assert.Equal(new byte[] { 0, 1, 1, 0 }, lockInfo.ConvertAll(l => l.layer).ToArray());
    }
  }

  /// <summary>Signal blocks of a railway (SignalBlock): the flow along the block and its save.</summary>
  public class SignalBlockTests {
    [Fact]
    public void ABlockFlowsAwayFromItsFirstIntersectionAndSurvivesASave() {
      TestRoad.Create();
      // The intersections (1,3) and (5,3) bound the block, and its tiles run between them along
      // row 3.
      var block = new SignalBlock(new[] { TestRoad.T(1, 3), TestRoad.T(5, 3) }, null) {
        tiles = new[] { TestRoad.T(2, 3), TestRoad.T(3, 3), TestRoad.T(4, 3) }
      };
      // Update sets the flow away from the first intersection, which here is East on every tile of
      // the block. A tile outside the block reports Invalid.
      block.Update();
      Assert.Equal(Direction.East, block.GetFlowAt(TestRoad.T(2, 3)));
      Assert.Equal(Direction.East, block.GetFlowAt(TestRoad.T(4, 3)));
      Assert.Equal(Direction.Invalid, block.GetFlowAt(TestRoad.T(4, 4)));

      // The state is set just before the save. The loaded block reports West, the reversed flow,
      // without another Update.
      block.signalState = SignalState.ONE_WAY_REVERSED;
      var stream = new MemoryStream();
      SignalBlock.Serialize(new BinaryWriter(stream), block);
      stream.Position = 0;
      var loaded = SignalBlock.Deserialize(new BinaryReader(stream));

      Assert.Equal(block.tiles, loaded.tiles);
      Assert.Equal(SignalState.ONE_WAY_REVERSED, loaded.signalState);
      Assert.Equal(Direction.West, loaded.GetFlowAt(TestRoad.T(3, 3)));
    }
  }

  /// <summary>The State's road connections (StatePathfinder): their tiles may not be demolished while they stand.</summary>
  public class StatePathfinderTests {
    [Fact]
    public void StateRoadTilesAreProtectedUntilTheirConnectionIsRemoved() {
      Engine.Reset();
      var pathfinder = new GameObject("State").AddComponent<StatePathfinder>();
      // The connection is later removed by 40, so 40 is its key. The tiles 10 to 40 on its path
      // are protected.
      pathfinder.AddConnection(40, 10, new List<int> { 10, 20, 30, 40 });

      Assert.True(pathfinder.IsImportantTile(20));
      // 21 is not on the connection's path.
      Assert.False(pathfinder.IsImportantTile(21));

      pathfinder.RemoveConnection(40);
      Assert.False(pathfinder.IsImportantTile(20));
    }
  }

  /// <summary>Logistic tickets find their pooled ticket through the LogisticTicketManager.</summary>
  public class LogisticTicketTests {
    [Fact]
    public void AnEmptyTicketCompletesWithItsOwnHandleAndIsGoneOnceReturned() {
      Engine.Reset();
      var manager = new GameObject("Tickets").AddComponent<LogisticTicketManager>();
      // No actions are added to the handle. Starting it completes at once and passes the handle
      // itself to onCompleted.
      var handle = manager.GetHandle();
      LogisticActionTicketHandle completed = LogisticActionTicketHandle.INVALID;
      handle.onCompleted += h => completed = h;

      handle.StartTicket();

      Assert.True(completed.Equals(handle));
      Assert.True(handle.isValidHandle);
      // Once returned to the manager, the handle stops being valid.
      manager.ReturnEntity(handle);
      Assert.False(handle.isValidHandle);
    }
  }
}

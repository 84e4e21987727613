/*
 * Checks, over two engine steps, that the default Entities world updates its end-of-frame
 * transform system during each frame and updates the barrier after that system.
 */
using System.Linq;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests {
  /// <summary>The default world of the Entities stand-in, as the player loop runs it with 002's system.</summary>
  public class EntitiesWorldTests {
    [Fact]
    public void EachFrameUpdatesEndFrameTransformSystemBeforeEndFrameBarrier() {
      // The reset runs first so that World.Initialize builds a fresh world, where each Single
      // lookup below expects exactly one system of its type.
      Engine.Reset();
      Unity.Entities.World world = Unity.Entities.World.Initialize();
      try {
        var transforms = world.Systems.OfType<EndFrameTransformSystem>().Single();
        var barrier = world.Systems.OfType<EndFrameBarrier>().Single();
        for (int frame = 0; frame < 2; frame++) {
          int before = world.Version;
          Engine.Step();
          Assert.True(transforms.LastUpdateVersion > before);
          Assert.True(barrier.LastUpdateVersion > transforms.LastUpdateVersion);
        }
      } finally {
        world.Dispose();
      }
    }
  }
}

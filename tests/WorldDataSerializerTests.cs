/*
 * Round-trip tests for WorldDataSerializer. Each test fills a WorldData asset in memory, writes it
 * to a temporary file with Serialize, reads it into a fresh asset with Populate, and compares the
 * fields. The first test covers packed arrays, null arrays and the file's size. The second covers
 * a region's resource sites, one of them with no node tiles. Both delete the file in finally, even
 * when an assertion fails.
 */
using System.IO;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The world data file: arrays are packed (BinaryFormatter, LZ4, base64) into its JSON and unpacked on load.</summary>
  public class WorldDataSerializerTests
  {
    [Fact]
    public void PackedHeightArrayUnpacksToTheSameArray()
    {
      var height = new byte[256 * 256];
      // Each value is the row (i / 256) plus the column's band of 16 (i % 256 / 16), mod 7. For
      // example, i = 300 is row 1, column 44, band 2, so its value is 3. Values stay within 0..6
      // and repeat in runs, so they compress well.
      for (int i = 0; i < height.Length; i++) height[i] = (byte) ((i / 256 + i % 256 / 16) % 7);
      var data = ScriptableObject.CreateInstance<WorldData>();
      data.height = height;
      // 0xffffffff checks that the top of the uint range survives the round trip.
      data.water = new uint[] { 1, 2, 0xffffffff };
      // A new asset's arrays are empty: biomes and the State's connections are left out of this world.
      data.biomes = null;
      data.stateConnections = null;
      data.regions = new WorldData.ExportedRegion[0];
      data.buildings = new WorldData.ExportedBuilding[0];
      data.resources = new WorldData.ExportedResource[0];
      data.roads = new WorldData.ExportedRoadList[0];
      data.additionalConnections = new WorldData.ExportedAdditionalConnections[0];
      string path = System.IO.Path.GetTempFileName();
      try
      {
        WorldDataSerializer.Serialize(path, data);
        var loaded = ScriptableObject.CreateInstance<WorldData>();
        WorldDataSerializer.Populate(path, loaded);

        Assert.Equal(height, loaded.height);
        Assert.Equal(data.water, loaded.water);
        Assert.Null(loaded.biomes);
        // Packed through LZ4, the repetitive heights take far less room than their raw base64.
        Assert.True(new FileInfo(path).Length < height.Length / 4);
      }
      finally
      {
        File.Delete(path);
      }
    }

    [Fact]
    public void AResourceSiteWithoutNodeTilesIsWrittenAndReadBackWithTheRegionsOtherSites()
    {
      var ore = new GameObject("IronOreDeposit").AddComponent<ResourceNode>();
      var type = ScriptableObject.CreateInstance<SettlementType>();
      type.name = "Town";
      var config = ScriptableObject.CreateInstance<SettlementConfig>();
      config.name = "TownConfig";
      // The ore, type and config are loaded before serializing, and the loaded site's resource
      // must be the very same ore object, as the last assertion checks.
      TestGameData.Load(ore, type, config);
      var data = ScriptableObject.CreateInstance<WorldData>();
      // A region whose first site has no nodes left, and a second site with two.
      data.regions = new[] { new WorldData.ExportedRegion {
        center = 130, tiles = new[] { 130, 140, 141 }, settlementType = type, config = config,
        sites = new[] {
          new WorldData.ExportedResourceSite { resource = ore, center = 130, amount = 500, nodeTiles = new int[0] },
          new WorldData.ExportedResourceSite { resource = ore, center = 140, amount = 300, nodeTiles = new[] { 140, 141 } } } } };
      data.buildings = new WorldData.ExportedBuilding[0];
      data.resources = new WorldData.ExportedResource[0];
      data.roads = new WorldData.ExportedRoadList[0];
      data.additionalConnections = new WorldData.ExportedAdditionalConnections[0];
      string path = System.IO.Path.GetTempFileName();
      try
      {
        WorldDataSerializer.Serialize(path, data);
        var loaded = ScriptableObject.CreateInstance<WorldData>();
        WorldDataSerializer.Populate(path, loaded);

        WorldData.ExportedResourceSite[] sites = Assert.Single(loaded.regions).sites;
        // Assert.Empty fails on null, so the empty nodeTiles array must come back as an array, not
        // null.
        Assert.Empty(sites[0].nodeTiles);
        Assert.Equal(500, sites[0].amount);
        Assert.Equal(new[] { 140, 141 }, sites[1].nodeTiles);
        Assert.Same(ore, sites[1].resource);
      }
      finally
      {
        File.Delete(path);
      }
    }
  }
}

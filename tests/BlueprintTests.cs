using System.IO;
using Blueprints;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Layouts saved by the blueprint create mode to StreamingAssets/Layouts and read back by the blueprints panel.</summary>
  public class BlueprintTests
  {
    [Fact]
    public void ASavedLayoutLoadsBackWithItsRoadsAndBridgeAroundTheSameCentre()
    {
      HostStartTests.Start(600);
      var world = new GameObject("World").AddComponent<World>();
      world.gameObject.AddComponent<WorldHeight>();
      world.size = 64;
      world.PrepareWorld();
      try
      {
        // Two road tiles and a bridge over two tiles, as the create mode collects a selection.
        var data = new BlueprintCreationData { name = "Crossing" };
        foreach (int tile in new[] { Tile.GetIndex(9, 10), Tile.GetIndex(11, 10) })
        {
          data.connectivityTiles.Add(tile);
          data.connectivityTilesData.Add(new ConnectivityTileData("Road", 5, tile));
        }
        data.bridges.Add(new BridgeData("Road", new Int2(Tile.GetIndex(13, 10), Tile.GetIndex(16, 10)), 1));

        Blueprint saved = BlueprintsSaveLoad.SaveToDiskAsNew(data);
        Assert.Equal("Crossing (2)", BlueprintsSaveLoad.SaveToDiskAsNew(data).name);
        BlueprintsSaveLoad.LoadAllBlueprints();

        Assert.Equal(2, BlueprintsSaveLoad.loadedBlueprints.Count);
        Blueprint loaded = BlueprintsSaveLoad.loadedBlueprints.Find(b => b.name == "Crossing");
        Assert.Equal("9x1", loaded.sizeText);
        Assert.Equal(saved.connectivityData, loaded.connectivityData);
        Assert.Equal(saved.bridgesData, loaded.bridgesData);
        // Positions are kept relative to the centre of the selection (x 13, the mean of the road tiles, ramps and bridge ends).
        Assert.Equal(new Vector3(-4, 0, 0), (Vector3) loaded.connectivityData[0].position);
      }
      finally
      {
        if (Directory.Exists(BlueprintsSaveLoad.saveFilesPath)) Directory.Delete(BlueprintsSaveLoad.saveFilesPath, true);
        Engine.Reset();
      }
    }
  }
}

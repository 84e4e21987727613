using System.IO;
using System.Linq;
using Blueprints;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Layouts saved by the blueprint create mode to StreamingAssets/Layouts and read back by the blueprints panel.</summary>
  public class BlueprintTests
  {
    [Fact]
    public void ABlueprintOfAFarmWithItsFieldAndRoadMadeInThePanelIsSavedListedAndPlacedElsewhereForItsCost()
    {
      TestPlayer.StartGame();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        Building farmPrefab = PlayedGame.Asset<Building>("WheatFarm");
        Building first = BuildingManager.instance.GetBuilding(TestPlayer.Place(farmPrefab, region, 0, ConstructionBarCommandBehaviour.OPEN_FARMS_MENU));
        // The mode goes on with the farm's fields: one field, then a right click ends it.
        TestPlayer.Click(TestPlayer.FindSpot(BuildBuildingMode.instance.currentPrefab, region, BuildBuildingMode.instance.rotation, 0, null, BuildBuildingMode.instance.context));
        TestPlayer.Click(first.tile, 2, 1);
        Building field = Assert.Single(first.GetComponent<ModuleOwner>().modules).building;
        int road = first.topology.GetAnyConnectionTile(first.tile, first.rotation, "Road");
        Tile.GetCoordinates(road, out int rx, out int ry);
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Road");
        TestPlayer.Drag(Tile.GetIndex(rx - 1, ry), Tile.GetIndex(rx + 1, ry));
        TestPlayer.Click(road, 2, 1);

        // The bar's blueprints command opens the panel; its "new" button starts the selection, a drag over the farm, its
        // field and road selects them, and the "save" button saves the blueprint, which is listed and picked to place.
        TestPlayer.Command(ConstructionBarCommandBehaviour.TOGGLE_BLUEPRINTS_MENU);
        var panel = Object.FindObjectOfType<UI.BlueprintsPanel.BlueprintsPanel>();
        Assert.NotNull(panel);
        panel.newBlueprintButton.onClick.Invoke();
        Assert.True(BuildModes.BlueprintCreateMode.instance.enabled);
        var corners = new[] { first.tile, field.tile, road }.Select(t => Tile.GetCoordinates(t)).ToList();
        TestPlayer.Drag(Tile.GetIndex(corners.Min(c => c.x) - 2, corners.Min(c => c.y) - 2), Tile.GetIndex(corners.Max(c => c.x) + 2, corners.Max(c => c.y) + 2), 3);
        Assert.True(panel.saveBlueprintButton.gameObject.activeSelf);
        Assert.Equal(new[] { "Wheat Farm", "Wheat Field" }, panel.costPanel.buildingsEntries.Select(e => e.name));
        panel.saveBlueprintButton.onClick.Invoke();

        TestPlayer.Run(1);
        Assert.True(File.Exists(System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, "New Layout.layout")));
        // Its screenshot, taken as the frame renders.
        Assert.True(File.Exists(System.IO.Path.Combine(BlueprintScreenshotMaker.saveFilesPath, "New Layout.jpg")));
        UI.BlueprintsPanel.BlueprintUIEntry entry = Assert.Single(panel.entries);
        Assert.Equal("New Layout", entry.blueprintName);
        Assert.Same(entry, panel.selectedBlueprintEntry);
        Assert.True(BuildModes.BlueprintPlaceMode.instance.enabled);

        // The player points where the cost panel lists nothing that can't be placed, and clicks.
        int buildings = BuildingManager.instance.buildingsList.Count;
        double money = TestPlayer.Money(Player.humanPlayer), cost = 0;
        Vector3 farmOffset = entry.blueprint.buildingsData[0].position;
        int spot = -1;
        for (int k = 0; spot < 0 || panel.costPanel.hasInvalidEntries; k++)
        {
          int farmSpot = TestPlayer.FindSpot(farmPrefab, region, first.rotation, k);
          Assert.True(farmSpot >= 0);
          Tile.GetCoordinates(farmSpot, out int x, out int y);
          if (System.Math.Abs(x - corners[0].x) < 12 && System.Math.Abs(y - corners[0].y) < 12) continue;
          // Not where the copy's road would run on a road already there (the panel lists that tile at its price too).
          if (Enumerable.Range(-1, 3).Select(d => Tile.GetIndex(rx + d + x - corners[0].x, ry + y - corners[0].y)).Any(t => t < 0 || ConnectivityNetworks.Road.At(t))) continue;
          spot = Tile.GetIndex(x - Mathf.RoundToInt(farmOffset.x), y - Mathf.RoundToInt(farmOffset.z));
          TestPlayer.Point(spot);
          cost = panel.costPanel.totalCost;
        }
        TestPlayer.Click(spot, 2);

        Assert.Equal(buildings + 2, BuildingManager.instance.buildingsList.Count);
        Building copy = BuildingManager.instance.buildingsList.Single(b => b.prefab == farmPrefab && b != first);
        Assert.Same(Player.humanPlayer, copy.buildingOwner);
        Assert.Same(field.prefab, Assert.Single(copy.GetComponent<ModuleOwner>().modules).building.prefab);
        Assert.True(ConnectivityNetworks.Road.At(copy.topology.GetAnyConnectionTile(copy.tile, copy.rotation, "Road")));
        Assert.True(cost > 32000);
        Assert.Equal(money - cost, TestPlayer.Money(Player.humanPlayer), 3);
        Assert.False(BuildModes.BlueprintPlaceMode.instance.enabled);

        // The row's name field renames the blueprint and its file; a click on the row picks it to place again.
        Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<UI.BlueprintsPanel.BlueprintUIEntry>(panel).Contains(entry)));
        var name = panel.GetComponentInChildren<UI.BlueprintsPanel.BlueprintNameInputField>().GetComponent<TMPro.TMP_InputField>();
        Assert.True(TestPlayer.Run(2, () => name.text == "New Layout"));
        name.text = "Farm";
        name.onEndEdit.Invoke(name.text);
        TestPlayer.Run(1);
        Assert.Equal("Farm", entry.blueprintName);
        Assert.True(File.Exists(System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, "Farm.layout")));
        Assert.False(File.Exists(System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, "New Layout.layout")));
        TestPlayer.ClickRow(panel, entry);
        Assert.True(BuildModes.BlueprintPlaceMode.instance.enabled);

        // The row's delete asks first; yes deletes the file and the entry. The bar's command closes the panel.
        TestPlayer.ClickRow(panel, entry, "Delete");
        Assert.True(panel.deleteLayoutPopUp.activeSelf);
        panel.deleteLayoutYesButton.onClick.Invoke();
        Assert.Empty(panel.entries);
        Assert.False(File.Exists(System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, "Farm.layout")));
        TestPlayer.Command(ConstructionBarCommandBehaviour.TOGGLE_BLUEPRINTS_MENU);
        Assert.False(panel.gameObject.activeSelf);
      }
      finally
      {
        if (Directory.Exists(BlueprintsSaveLoad.saveFilesPath)) Directory.Delete(BlueprintsSaveLoad.saveFilesPath, true);
        Engine.Reset();
      }
    }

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

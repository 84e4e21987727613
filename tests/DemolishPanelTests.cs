using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  public class DemolishPanelTests
  {
    [Fact]
    public void ABuildingsOpenPanelGoesWithTheDemolishedBuilding()
    {
      TestPlayer.StartGame();
      var errors = new List<string>();
      Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + stack); };
      try
      {
        Region home = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        Building warehouse = PlayedGame.Place("Warehouse", home.center);
        TestPlayer.Run(2);
        GameObject tab = PlayedGame.OpenTab(warehouse, "Destinations");
        var panel = warehouse.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI;
        TestPlayer.Run(2);
        Application.logMessageReceived += log;
        var popup = Object.FindObjectOfType<ConfirmationPopup>();
        DemolishBuildMode.instance.StartMode();
        TestPlayer.Drag(warehouse.tile, warehouse.tile, 2);
        popup.Confirm();
        TestPlayer.Run(5);
        DemolishBuildMode.instance.StopMode();
        Assert.False(warehouse);
        Assert.False(panel);
        Assert.Empty(errors);
      }
      finally
      {
        Application.logMessageReceived -= log;
        Engine.Reset();
      }
    }
  }
}

using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Console = DevConsole.Console;

namespace ProjectAutomata.Tests
{
  /// <summary>In a running game: the map's overlays, the camera, and the developer console's commands.</summary>
  public class CameraAndOverlaysTests
  {
    static void StepSeconds(float seconds)
    {
      for (int i = 0; i < seconds / Engine.stepSeconds; i++) Engine.Step();
    }

    [Fact]
    public void TheMapLayersPanelShowsOneOverlayAtATimeAndABuildModeLocksTheGridUntilItStops()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        MapOverlayManager manager = MapOverlayManager.instance;
        var layers = Object.FindObjectOfType<MapLayersUI>();
        // Each named with its toggle key.
        Assert.Equal(new[] { "Grid (G)", "Pollution (P)", "Traffic (T)" }, layers.overlays.Select(o => o.name).OrderBy(n => n));
        MapLayersUI.MapOverlay pollution = layers.overlays.Single(o => o.overlay.id == "pollution");
        MapLayersUI.MapOverlay traffic = layers.overlays.Single(o => o.overlay.id == "traffic");
        PollutionHeatmap heatmap = ((PollutionOverlay)pollution.overlay).overlaysVolume.profile.GetSetting<PollutionHeatmap>();

        // The pollution overlay fades the heatmap in; showing the traffic overlay fades it out.
        pollution.Toggle();
        StepSeconds(0.5f);
        Assert.True(pollution.visible);
        Assert.True(heatmap.visible.value);
        Assert.Equal(1f, heatmap.effectOpacity.value, 3);
        traffic.Toggle();
        StepSeconds(0.5f);
        Assert.True(traffic.visible);
        Assert.False(pollution.visible);
        Assert.False(heatmap.visible.value);

        // Picking a building shows the grid, locked: the panel can't replace it until the mode stops, which brings
        // back the traffic overlay.
        BuildBuildingMode.instance.PrepareAndStart(GameData.instance.GetAsset<Building>("Headquarters"));
        Engine.Step();
        Assert.Equal("grid", manager.currentOverlay.id);
        pollution.Toggle();
        Assert.Equal("grid", manager.currentOverlay.id);
        BuildBuildingMode.instance.StopMode();
        Engine.Step();
        Assert.True(traffic.visible);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ConsoleCommandsActOnTheRunningGameAndMarkItAsCheated()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        IActor player = Player.humanPlayer;
        double money = MoneyManager.instance.GetBalance(player.money);
        Assert.False(EndGameManager.instance.usedCheats);

        // The one command the game lists as no cheat leaves the game unmarked.
        Assert.True(Console.ExecuteCommand("iworkedhard"));
        Assert.False(EndGameManager.instance.usedCheats);

        Assert.True(Console.ExecuteCommand("smallloan 5000"));
        Assert.Equal(money + 5000, MoneyManager.instance.GetBalance(player.money), 0);
        Assert.True(EndGameManager.instance.usedCheats);

        Assert.True(Console.ExecuteCommand("trigger_static_event bread craze"));
        Assert.Contains(player.worldEvents.GetActiveStaticEvents(), e => e.data.name == "BreadCraze");

        Assert.True(Console.ExecuteCommand("hyperspeed 3"));
        Assert.Equal(3f, Time.timeScale);

        Assert.True(Console.ExecuteCommand("build Headquarters"));
        Engine.Step();
        Assert.True(BuildBuildingMode.instance.enabled);
        Assert.Equal("Headquarters", BuildBuildingMode.instance.currentPrefab.name);

        // The game's log is mirrored into the console.
        Debug.Log("Saved.");
        Assert.EndsWith("[Log]: Saved.", Console.loggedLines.Last());
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

/*
 * Drives a started game through engine steps, simulated key presses, panel clicks and developer
 * console commands, then checks what the map overlays, the camera, the cursor and the console
 * show. Each test starts its own game and calls Engine.Reset in a finally block, so a failed
 * assertion never leaves a running game behind for the next test. StepSeconds turns simulated
 * seconds into whole Engine.Step calls, and the campaign and tutorial tests use it too. Timed
 * checks either step a fixed span or poll with TestPlayer.Until, which returns whether the
 * condition came true.
 */
using System.Collections.Generic;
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
    /// <summary>Runs the frames that the given seconds of the simulated clock take.</summary>
    internal static void StepSeconds(float seconds)
    {
      // The loop runs while i is below seconds / stepSeconds, so a fractional remainder adds one
      // more whole step. With a 0.02 s step, 0.51 s gives 26 steps. Zero or negative seconds run
      // no step.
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
        // The heatmap is a setting on the pollution overlay's post-processing volume profile, so
        // its visibility and fade opacity can be read directly.
        PollutionHeatmap heatmap = ((PollutionOverlay)pollution.overlay).overlaysVolume.profile.GetSetting<PollutionHeatmap>();

        // The pollution overlay's row fades the heatmap in; the traffic overlay's fades it out.
        TestPlayer.Overlay("pollution");
        // Half a second lets the fade finish before opacity is compared to 1 at three decimal
        // places.
        StepSeconds(0.5f);
        Assert.True(pollution.visible);
        Assert.True(heatmap.visible.value);
        Assert.Equal(1f, heatmap.effectOpacity.value, 3);
        TestPlayer.Overlay("traffic");
        StepSeconds(0.5f);
        Assert.True(traffic.visible);
        Assert.False(pollution.visible);
        Assert.False(heatmap.visible.value);

        // Picking a building shows the grid, locked: the panel can't replace it until the mode stops, which brings
        // back the traffic overlay.
        BuildBuildingMode.instance.PrepareAndStart(GameData.instance.GetAsset<Building>("Headquarters"));
        // One step lets the build mode's start take effect before the current overlay is read.
        Engine.Step();
        Assert.Equal("grid", manager.currentOverlay.id);
        // While the mode holds the grid, an overlay request from the panel leaves the grid in
        // place.
        TestPlayer.Overlay("pollution");
        Assert.Equal("grid", manager.currentOverlay.id);
        BuildBuildingMode.instance.StopMode();
        Engine.Step();
        // Stopping the mode gives back the overlay that was showing before it started.
        Assert.True(traffic.visible);
      }
      finally
      {
        // The reset runs even when an assertion throws, so later tests start from a fresh engine.
        Engine.Reset();
      }
    }

    [Fact]
    public void ATruckHeatsTheRoadItDrivesOnTheTrafficLayer()
    {
      PlayedGame.NewGame();
      try
      {
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building farm = PlayedGame.Place("WheatFarm", town);
        farm.storage.Put(PlayedGame.Asset<ProductDefinition>("Wheat"), 8);
        PlayedGame.SendTo(farm, warehouse);
        var layers = Object.FindObjectOfType<MapLayersUI>();
        TestPlayer.Overlay("traffic");
        TestPlayer.Speed(0);
        // Checking the result of Until makes a truck that never leaves fail here, rather than at
        // Single.
        Assert.True(TestPlayer.Until(() => VehicleManager.instance.activeVehicles > 0));
        Vehicle truck = VehicleManager.instance.vehicles.Single();

        // The road tiles the truck drives over warm up, and the traffic layer's map shows the heat.
        var driven = new HashSet<int>();
        TrafficHeatmapManager heat = TrafficHeatmapManager.instance;
        Assert.True(TestPlayer.Until(() =>
        {
          // Each polled frame adds the truck's current tile, so heat is still found on a tile the
          // truck has already left.
          driven.Add(Tile.GetIndex(truck.transform.position));
          return driven.Any(t => heat.GetHeatClamped(t) > 0);
        }));
        int hot = driven.First(t => heat.GetHeatClamped(t) > 0);
        // The warmed tile must be part of the road network's reality layer.
        Assert.True(ConnectivityNetworks.Road.realityLayer.At(hot));
        // The heat texture is a private field read by reflection, so renaming _heatTexture breaks
        // this test.
        var map = (Texture2D)typeof(HeatmapOverlay).GetField("_heatTexture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
          .GetValue(layers.overlays.Single(o => o.overlay.id == "traffic").overlay);
        // Waiting one update period lets the texture take in the new heat before the pixel is
        // read.
        StepSeconds(heat.secondsToUpdate);
        Tile.GetCoordinates(hot, out int x, out int y);
        Assert.True(map.GetPixel(x, y).r > 0);
        // Where no truck drives, the road stays cold.
        Assert.Contains(ConnectivityNetworks.Road.realityLayer.GetAllTiles(), t => !driven.Contains(t) && heat.GetHeatClamped(t) == 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheCameraModeKeysEnterAndLeaveTheFlybyAndTopDownViewsAndTheMovementKeysFly()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        CameraManager cameras = CameraManager.instance;
        Transform camera = cameras.targetCamera.transform;
        Assert.Equal(CameraModeType.LOCKED, cameras.activeMode.type);
        // Each key toggles between its own mode and LOCKED. The last press leaves flyby on, which
        // the flying check below relies on.
        foreach (var (key, mode) in new[] { ("ToggleFlyby", CameraModeType.FLYBY), ("ToggleFlyby", CameraModeType.LOCKED),
                   ("ToggleTopDown", CameraModeType.TOPDOWN), ("ToggleTopDown", CameraModeType.LOCKED), ("ToggleFlyby", CameraModeType.FLYBY) })
        {
          SavegameTests.PressKey(key);
          Assert.Equal(mode, cameras.activeMode.type);
          StepSeconds(1f);
          // The sum is NaN if any coordinate is NaN, so one assertion covers all three.
          Assert.False(float.IsNaN(camera.position.x + camera.position.y + camera.position.z), mode + " at " + camera.position);
          // The top-down view looks straight down.
          if (mode == CameraModeType.TOPDOWN) Assert.True(camera.forward.y < -0.99f, "top-down looks along " + camera.forward);
        }

        // Flying: the forward key moves the camera along its view.
        Vector3 start = camera.position;
        // The first key bound to the CameraUp button, so the test follows whatever binding the
        // game data gives.
        KeyCode forward = InputManager.instance.GetKeys(GameData.instance.GetAsset<InputButton>("CameraUp"))[0].keyCode;
        Input.PressKey(forward, true);
        StepSeconds(0.5f);
        Input.PressKey(forward, false);
        // The dot product measures movement along the view direction only, so sideways drift
        // doesn't count toward the one-unit minimum.
        Assert.True(Vector3.Dot(camera.position - start, camera.forward) > 1f);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void LeavingTheFlybyViewUnlocksTheCursor()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        SavegameTests.PressKey("ToggleFlyby");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        SavegameTests.PressKey("ToggleFlyby");
        Assert.Equal(CameraModeType.LOCKED, CameraManager.instance.activeMode.type);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AfterTheCompaniesPanelGlidesToTheHeadquartersTheRotateKeyStillTurnsTheCamera()
    {
      TestPlayer.StartGame();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var movement = Object.FindObjectOfType<CameraMovementController>();
        Transform camera = CameraManager.instance.targetCamera.transform;
        // Focusing on the HQ starts a glide. Clicking PlayersButton closes the panel before the
        // test waits for the glide to reach the HQ and stop.
        TestPlayer.ClickButton(CompanySharesTests.OpenCompany(Player.humanPlayer), "FocusOnHQ");
        TestPlayer.ClickButton(Object.FindObjectOfType<PlayersInfoUIPanel>().transform.parent, "PlayersButton");
        Assert.True(TestPlayer.Until(() => movement.targetPosition == hq.transform.position && !movement.cameraMoved, 60));

        // Once the glide has ended, the rotate key turns the camera a quarter round.
        float yaw = camera.eulerAngles.y;
        SavegameTests.PressKey("RotateCameraLeft");
        // DeltaAngle handles wrap-around (350° to 10° counts as 20°). A threshold of 80 gives a
        // quarter turn some tolerance.
        Assert.True(TestPlayer.Until(() => Mathf.Abs(Mathf.DeltaAngle(camera.eulerAngles.y, yaw)) > 80f, 30));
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

        // A line whose arguments don't parse is refused, with the reason in the console's log, and runs nothing.
        Assert.False(Console.ExecuteCommand("smallloan lots"));
        // The refusal reason is the last logged console line.
        Assert.StartsWith("[Error] Bad command line 'smallloan lots'", Console.loggedLines.Last());
        // A missing argument is refused just like an unparsable one.
        Assert.False(Console.ExecuteCommand("smallloan"));
        Assert.False(EndGameManager.instance.usedCheats);

        Assert.True(Console.ExecuteCommand("smallloan 5000"));
        // Zero decimal places tolerates rounding below one unit of money.
        Assert.Equal(money + 5000, MoneyManager.instance.GetBalance(player.money), 0);
        Assert.True(EndGameManager.instance.usedCheats);

        // The two words "bread craze" are expected to resolve to the event named BreadCraze.
        Assert.True(Console.ExecuteCommand("trigger_static_event bread craze"));
        Assert.Contains(player.worldEvents.GetActiveStaticEvents(), e => e.data.name == "BreadCraze");

        Assert.True(Console.ExecuteCommand("hyperspeed 3"));
        Assert.Equal(3f, Time.timeScale);

        Assert.True(Console.ExecuteCommand("build Headquarters"));
        // One step is needed for the build mode to start before its state is read.
        Engine.Step();
        Assert.True(BuildBuildingMode.instance.enabled);
        Assert.Equal("Headquarters", BuildBuildingMode.instance.currentPrefab.name);

        // The game's log is mirrored into the console.
        Debug.Log("Saved.");
        // EndsWith rather than Equal, because the mirrored line may carry a prefix before the type
        // tag.
        Assert.EndsWith("[Log]: Saved.", Console.loggedLines.Last());
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

// The start of the game: the host does what the engine does for it and no more. It builds the game's scenes in
// code (HostScenes), loads the first one and runs the player loop until the game quits, the frame limit is reached
// or the days asked for have passed; then it stores the player's settings as the engine does when the application
// ends. What it prints beside the game's log is what the screen shows: the bootstrap steps, the scene that is up,
// the world once generated, the calendar day by day, and the date, money and counts when it stops.
// Usage: Host.exe [no-intro] [--frames N] [--days N [--seed S] [--freeplay] [--speed 1|2|3] [--<choice> <value>]... [--continue]
//   [--save NAME]]
//   no-intro is read by the game's GameBootstrapper from the command line. With --days, the player starts a new game
//   from the menu's new-game screen with the choices given (see HostNewGame.Choices: --size 128|256|512, --ai 0..3,
//   --rivers 0..3, --coasts 0..4, --lakes None|Few|Normal|Many, --terrain Flat|Normal|Rough, --resources
//   Low|Normal|High, --frequency Many|Normal|Few, --loan None|1M|2M|5M, ...), unpauses at the chosen speed and plays
//   that many days. With --continue the player presses the menu's Continue instead (the latest save, MainMenu.LoadLatestSave);
//   with --save, once the days are played, the player types NAME into the pause menu's save dialog (which starts with
//   the world's name) and presses Enter.
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host {
  public static class Program {
    private const int DefaultFrames = 1800;

    public static int Main(string[] args) {
      int maxFrames = -1, days = 0, speed = 3;
      string seed = null, saveName = null;
      bool freePlay = false, continueGame = false;
      var choices = new List<KeyValuePair<string, string>>();
      for (int i = 0; i < args.Length; i++) {
        string key = args[i].StartsWith("--", StringComparison.Ordinal) ? args[i].Substring(2) : null;
        if (key == null) continue;
        if (key == "freeplay") freePlay = true;
        else if (key == "continue") continueGame = true;
        else if (i + 1 >= args.Length) throw new ArgumentException($"--{key} needs a value.");
        else if (key == "frames") maxFrames = int.Parse(args[++i]);
        else if (key == "days") days = int.Parse(args[++i]);
        else if (key == "seed") seed = args[++i];
        else if (key == "save") saveName = args[++i];
        else if (key == "speed") speed = int.Parse(args[++i]);
        else if (HostNewGame.Choices.TryGetValue(key, out string option)) choices.Add(new KeyValuePair<string, string>(option, args[++i]));
        else throw new ArgumentException($"Unknown option --{key}.");
      }
      // A day lasts SecondsPerDay of game time; at the slowest speed that is SecondsPerDay * 60 frames.
      if (maxFrames < 0) maxFrames = days > 0 ? 36000 + (int)(days * HostWorld.SecondsPerDay * 60 * 2) : DefaultFrames;

      // Started from its own folder, as a launcher starts the game: the player's mods folder ("Mods") is found there.
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
      HostScenes.Start();
      string info = null, scene = null;
      int frames = 0, firstDay = -1, shownDay = -1;
      bool started = false, speedSet = false;
      while (frames < maxFrames && Engine.Run(1) == 1) {
        frames++;
        if (SceneManager.GetActiveScene().name != scene) {
          scene = SceneManager.GetActiveScene().name;
          Console.WriteLine($"[screen] scene {scene}");
        }
        var bootstrapper = Object.FindObjectOfType<GameBootstrapper>();
        if (bootstrapper != null && bootstrapper.info != null && bootstrapper.info != info) {
          info = bootstrapper.info;
          Console.WriteLine($"[screen] {bootstrapper.progress * 100:0}% {info}");
        }
        HostScenes.ShowErrorPopup();
        if (days <= 0) continue;

        // The player opens the new-game screen once the menu has its module, makes the choices and presses Play.
        if (!started && scene == "MainMenu" && GameModuleRepository.instance != null && GameModuleRepository.instance.currentModule != null) {
          started = true;
          if (continueGame) HostNewGame.Press(MainMenu.instance.mainMenuWrappedObject.transform, "Continue");
          else HostNewGame.Play(seed, freePlay, choices);
        }
        // The world is ready and the calendar set when the game has started paused: the player clicks a speed.
        TimeManager time = scene == "game" ? TimeManager.instance : null;
        if (time == null || !time.IsInvoking("NewDay")) continue;
        if (firstDay < 0) {
          firstDay = time.today.CountDays();
          HostReport.World();
          // The time controls show once the headquarters stands: the player places it first.
          string town = Player.humanPlayer.hqBuilt ? null : HostScenes.PlaceHeadquarters(HostScenes.LargestRegion());
          if (town != null) Console.WriteLine($"[screen] headquarters placed in the region of {town}");
          else if (!Player.humanPlayer.hqBuilt) {
            // Nothing is played (no time controls, no money panel) and nothing saved.
            Console.WriteLine("[screen] no headquarters placed: the largest region has no free spot for it");
            firstDay = -1;
            break;
          }
        }
        // The time controls show once the main view sees the headquarters: the player clicks a speed.
        if (!speedSet) {
          var controls = Object.FindObjectOfType<SpeedControlsViewModel>();
          if (controls == null) continue;
          HostNewGame.Press(controls.transform, "Speed" + Mathf.Clamp(speed, 1, SpeedControls.instance.levelCount));
          speedSet = true;
        }
        int day = time.today.CountDays();
        if (day != shownDay) {
          shownDay = day;
          HostReport.Day();
        }
        if (day - firstDay >= days) break;
      }
      if (firstDay >= 0) HostReport.Screen();
      if (firstDay >= 0 && saveName != null) {
        // The pause menu's save dialog lists the saves (read in the background); its name field starts with the world's
        // name: the player types the name and presses Enter. A name already taken asks to overwrite.
        MainMenu.instance.Show();
        HostNewGame.Press(MainMenu.instance.mainNavigation.transform, MainMenu.instance.saveGameDialog.name);
        var field = MainMenu.instance.saveGameDialog.GetComponentInChildren<TMPro.TMP_InputField>();
        Engine.Run(2);
        while (MainMenu.instance.savegameUi.loadingTask != null) Engine.Run(1);
        Console.WriteLine($"[screen] save dialog's name field: \"{field.text}\"");
        field.text = saveName;
        Input.PressKey(KeyCode.Return, true);
        Engine.Run(1);
        Input.PressKey(KeyCode.Return, false);
        if (MainMenu.instance.dialog.gameObject.activeSelf) HostNewGame.Press(MainMenu.instance.dialog.transform, "Option1");
        // The dialog reads the list again with the new save: the player sees it before quitting.
        while (MainMenu.instance.savegameUi.loadingTask != null) Engine.Run(1);
        Console.WriteLine($"[screen] saved as {saveName}");
      }
      PlayerPrefs.Save();
      GameModule module = GameModuleRepository.instance ? GameModuleRepository.instance.currentModule : null;
      Console.WriteLine($"[host] stopped after {frames} frames in scene {scene}; game module: {(module ? module.displayName : "none")}");
      return 0;
    }
  }
}

// The start of the game: the host does what the engine does for it and no more. It builds the game's scenes in
// code (HostScenes), loads the first one and runs the player loop until the game quits or the frame limit is
// reached; then it stores the player's settings as the engine does when the application ends. What it prints
// beside the game's log is what the screen shows: the bootstrap steps, and the scene that is up.
// Usage: Host.exe [no-intro] [--frames N]   (no-intro is read by the game's GameBootstrapper from the command line)
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host {
  public static class Program {
    private const int DefaultFrames = 1800;

    public static int Main(string[] args) {
      int maxFrames = DefaultFrames;
      for (int i = 0; i < args.Length; i++)
        if (args[i] == "--frames" && i + 1 < args.Length) maxFrames = int.Parse(args[++i]);

      HostScenes.Start();
      string info = null, scene = null;
      int frames = 0;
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
      }
      PlayerPrefs.Save();
      GameModule module = GameModuleRepository.instance ? GameModuleRepository.instance.currentModule : null;
      Console.WriteLine($"[host] stopped after {frames} frames in scene {scene}; game module: {(module ? module.displayName : "none")}");
      return 0;
    }
  }
}

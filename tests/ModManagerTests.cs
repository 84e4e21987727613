using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The mod manager of the main menu: the load order and the mods switched off are what the next start loads.</summary>
  public class ModManagerTests
  {
    static readonly string DevMods = Application.streamingAssetsPath + "/DevMods";

    static void WriteMod(string name, params string[] dependencies)
    {
      Directory.CreateDirectory(DevMods + "/" + name);
      string needs = string.Join(",", dependencies.Select(d => "\"" + d + "\""));
      File.WriteAllText(DevMods + "/" + name + "/desc.json", "{\"name\":\"" + name + "\",\"version\":1,\"dependencies\":[" + needs + "]}");
    }

    static List<string> Names(List<ModInstance> mods) => mods.Select(m => m.description.name).ToList();

    [Fact]
    public void TheNextStartLoadsTheModsInTheOrderChosenWithoutTheOnesSwitchedOffAndAfterWhatTheyNeed()
    {
      WriteMod("Alpha");
      WriteMod("Beta", "Alpha");
      WriteMod("Gamma");
      try
      {
        HostStartTests.Start(600);
        // The manager as the menu opens it: built while hidden, then shown in place of the menu's navigation.
        var screen = new GameObject("ModManager");
        screen.SetActive(false);
        var manager = screen.AddComponent<ModManagerViewModel>();
        manager._mainNavigation = MainMenu.instance.mainNavigation;
        screen.SetActive(true);

        // Beta needs Alpha: it comes after every mod without needs and can't be moved.
        ModViewModel beta = manager.mods.Last();
        Assert.Equal("Beta", beta.name);
        Assert.False(beta.canMoveUp);
        List<string> order = manager.mods.Select(m => m.name).ToList();
        manager.MoveModDown(manager.mods[0]);
        Assert.Equal(new[] { order[1], order[0], order[2], "Beta" }, manager.mods.Select(m => m.name));
        manager.mods.First(m => m.name == "Gamma").SetEnabledState(false);

        HostStartTests.Start(600, keepSettings: true);
        order = new[] { order[1], order[0], order[2] }.Where(n => n != "Gamma").Concat(new[] { "Beta" }).ToList();
        Assert.Equal(order, Names(ModLoader.instance.loadedMods));
        Assert.Equal(new[] { "Gamma" }, Names(ModLoader.instance.disabledMods));

        // The resetter of a new build switches Gamma on again for the start after it.
        var resetter = new GameObject("ModsResetter");
        resetter.SetActive(false);
        resetter.AddComponent<ModsResetter>().modsToEnable = new List<string> { "Gamma" };
        resetter.GetComponent<ModsResetter>().modsToDisable = new List<string>();
        resetter.SetActive(true);
        HostStartTests.Start(600, keepSettings: true);
        Assert.Contains("Gamma", Names(ModLoader.instance.loadedMods));
      }
      finally
      {
        foreach (string name in new[] { "Alpha", "Beta", "Gamma" }) Directory.Delete(DevMods + "/" + name, true);
        Engine.Reset();
      }
    }
  }
}

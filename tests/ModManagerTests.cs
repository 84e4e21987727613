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
        // The menu's mods button opens the manager in place of the menu's navigation.
        var manager = MenuScreens.Open((int)MainMenu.ViewId.MOD_MANAGER).GetComponent<ModManagerViewModel>();
        Assert.False(MainMenu.instance.mainNavigation.gameObject.activeSelf);

        // Beta needs Alpha: it comes after every mod without needs and can't be moved (its row has no Up or Down). A
        // row's details button shows its mod's details, which hide again.
        ModViewModel beta = manager.mods.Last();
        Assert.Equal("Beta", beta.name);
        Assert.Empty(MenuScreens.ShownRow(manager, beta).GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.name == "Up" || b.name == "Down"));
        MenuScreens.ClickRow(manager, beta, "Details");
        Assert.Same(beta, manager.selectedMod);
        MenuScreens.Click(manager, "Hide");
        Assert.False(manager.hasSelectedMod);
        List<string> order = manager.mods.Select(m => m.name).ToList();
        MenuScreens.ClickRow(manager, manager.mods[1], "Down");
        order = new List<string> { order[0], order[2], order[1], "Beta" };
        Assert.Equal(order, manager.mods.Select(m => m.name));
        MenuScreens.ClickRow(manager, manager.mods.First(m => m.name == "Gamma"), "Enabled");
        // Leaving asks to restart for the changes; "not now" goes back to the game modes.
        MenuScreens.Click(manager, "Back");
        EasyDialog dialog = MainMenu.instance.dialog;
        Assert.Equal("Mods changed", dialog.headlineText.text);
        Assert.Equal("Not now", dialog.option2Text.text);
        MenuScreens.Answer(2);
        Assert.False(manager.gameObject.activeSelf);
        Assert.True(MainMenu.instance.mainNavigation.gameObject.activeSelf);
        Assert.Equal((int)MainMenu.ViewId.GAME_MODES, MainMenu.instance.mainNavigation.currentlySelected);

        HostStartTests.Start(600, keepSettings: true);
        Assert.Equal(order.Where(n => n != "Gamma"), Names(ModLoader.instance.loadedMods));
        Assert.Equal(new[] { "Gamma" }, Names(ModLoader.instance.disabledMods));

        // The manager lists the order chosen; Gamma, switched on again there, is loaded by the start after.
        manager = MenuScreens.Open((int)MainMenu.ViewId.MOD_MANAGER).GetComponent<ModManagerViewModel>();
        Assert.Equal(order, manager.mods.Select(m => m.name));
        MenuScreens.ClickRow(manager, manager.mods.First(m => m.name == "Gamma"), "Enabled");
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

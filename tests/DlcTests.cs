using Galaxy.Api;
using Host;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The DLC module behind the store's ownership check, and the demo manager of a full game.</summary>
  public class DlcTests
  {
    [Fact]
    public void TheDlcModuleLoadsOnlyOnceTheStoreSaysItIsInstalledWhateverTheSavedSetting()
    {
      PlayerPrefs.DeleteAll();
      GameOptions.gameModule = HostAssets.DlcModuleId;
      HostStartTests.Start(600, keepSettings: true);
      try
      {
        // The saved DLC module is refused at the start, and so is the menu's module switch, while the store owns nothing.
        Assert.Equal(HostAssets.baseModule, GameModuleRepository.instance.currentModule);
        Assert.False(MainMenu.instance.owns2130);
        MainMenu.instance.LoadGameModule(HostAssets.dlcModule);
        TestPlayer.Run(120);
        Assert.Equal(HostAssets.baseModule, GameModuleRepository.instance.currentModule);

        // A full game has no demo: its demo manager removes itself.
        var demo = new GameObject("DemoManager").AddComponent<DemoManager>();
        TestPlayer.Run(1);
        Assert.True(demo == null);

        GalaxyInstance.Apps().SetDlcInstalled(0, true);
        Assert.True(MainMenu.instance.owns2130);
        MainMenu.instance.LoadGameModule(HostAssets.dlcModule);
        TestPlayer.Run(120);
        Assert.Equal(HostAssets.dlcModule, GameModuleRepository.instance.currentModule);
        Assert.Equal(HostAssets.DlcModuleId, GameOptions.gameModule);
      }
      finally
      {
        // The store stand-in is shut down with its manager: the next start owns nothing again.
        Engine.Reset();
      }
    }
  }
}

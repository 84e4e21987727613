/*
 * Runs the host's startup from its first scene, frame by frame, until the main menu has a game
 * module, and checks how the content folder and mod folders written into DevMods affect it. Start
 * is the shared entry point: it resets the engine and two static flags, wipes PlayerPrefs unless
 * told not to, then steps frames while collecting the bootstrapper's status texts. Each mod test
 * creates its folders before Start and, in finally, deletes them and resets the engine, so they
 * cannot leak into later starts. A failing bootstrap never sets a module, so Start runs out its
 * frame budget and the last status shows where loading stopped.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The start as the host runs it: GameBootstrapper, the content folder read by the game's ModLoader, the menu.</summary>
  public class HostStartTests
  {
    /// <summary>
    /// Mod folders written here are read by the next Start, which is why every test that writes
    /// here deletes its folder in finally.
    /// </summary>
    static readonly string DevMods = Application.streamingAssetsPath + "/DevMods";

    /// <summary>
    /// Starts from the first scene and runs frames until the menu has a module; returns the bootstrap steps shown.
    /// A new run of the program: the language and input singletons of an earlier run are gone, and so are the
    /// player's settings unless keepSettings.
    /// </summary>
    internal static List<string> Start(int maxFrames, bool keepSettings = false)
    {
      Engine.Reset();
      // GetField returns null if a field of that name is missing, and SetValue on null then
      // throws, so these names must match the game's private statics.
      typeof(I18n).GetField("_quittingApp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      typeof(InputManager).GetField("_hasInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      if (!keepSettings) PlayerPrefs.DeleteAll();
      HostScenes.Start();
      var steps = new List<string>();
      for (int i = 0; i < maxFrames; i++)
      {
        Engine.Step();
        var bootstrapper = Object.FindObjectOfType<GameBootstrapper>();
        // A status is added only when it differs from the last one recorded, so a step shown for
        // many frames is listed once; the sequence "A", "A", "B" becomes ["A", "B"], though a
        // later return to "A" is listed again.
        if (bootstrapper != null && bootstrapper.info != null && (steps.Count == 0 || steps[steps.Count - 1] != bootstrapper.info))
          steps.Add(bootstrapper.info);
        // If no module is ever set, the loop uses all maxFrames and returns whatever statuses it
        // saw; the failure tests depend on this.
        if (GameModuleRepository.instance != null && GameModuleRepository.instance.currentModule != null)
          break;
      }
      return steps;
    }

    [Fact]
    public void BootstrapLoadsTheContentFolderAndReachesTheMenuWithTheBaseModule()
    {
      List<string> steps = Start(600);

      Assert.Equal("Initializing Modding API", steps[0]);
      Assert.Equal("Ready!", steps[steps.Count - 1]);
      Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
      Assert.NotNull(MainMenu.instance);
      Assert.Equal(HostAssets.BaseModuleId, GameModuleRepository.instance.currentModule.id);
      Assert.False(GameModuleRepository.instance.CanSetModule(HostAssets.dlcModule));

      // The products and recipes of the content folder, resolved by name and indexed when the module was set.
      var wheat = GameData.instance.GetAsset<ProductDefinition>("Wheat");
      var flour = GameData.instance.GetAsset<ProductDefinition>("Flour");
      Assert.Equal("Crops", wheat.category.name);
      Assert.Equal("RawPrice", wheat.price.name);
      // Assert.Single requires wheat to be an ingredient in exactly one recipe.
      Recipe recipe = Assert.Single(RecipeDatabase.instance.GetRecipesWhereProductIsUsed(wheat));
      Assert.Equal(flour, recipe.firstResult);
      Engine.Reset();
    }

    [Fact]
    public void ABrokenContentFileStopsTheBootstrapAndDisablesItsModForTheNextStart()
    {
      string broken = DevMods + "/Broken";
      Directory.CreateDirectory(broken + "/content");
      File.WriteAllText(broken + "/desc.json", "{\"name\":\"Broken\",\"version\":1,\"dependencies\":[]}");
      // The JSON stops after an opening brace, so parsing this content file fails while mod Broken
      // loads.
      File.WriteAllText(broken + "/content/product.json", "{ \"type\": \"ProjectAutomata.ProductDefinition\", \"object\": {");
      try
      {
        List<string> steps = Start(300);

        Assert.Equal("Loading mod Broken", steps[steps.Count - 1]);
        Assert.Equal(HostScenes.FirstScene, SceneManager.GetActiveScene().name);
        Assert.True(ModLoader.instance.loadingModsFailed);
        Assert.True(ModLoader.instance.TryGetMod("Broken", out ModInstance mod) && !mod.isEnabled);
        // The error popup shows the player which mod failed and why.
        var popup = Object.FindObjectOfType<ErrorPopupViewModel>();
        Assert.True(popup.visible);
        Assert.Equal("Broken", popup.modName);
        Assert.False(string.IsNullOrEmpty(popup.error));
        // Its Exit quits.
        TestPlayer.ClickButton(popup, "Exit");
        Assert.Equal(1, Engine.Run(5));
      }
      finally
      {
        Directory.Delete(broken, true);
        Engine.Reset();
      }
    }

    [Fact]
    public void ASecondModFolderWithTheSameNameStopsTheBootstrapWithAnError()
    {
      string copy = DevMods + "/Broken copy";
      Directory.CreateDirectory(DevMods + "/Broken");
      Directory.CreateDirectory(copy);
      File.WriteAllText(DevMods + "/Broken/desc.json", "{\"name\":\"Broken\",\"version\":1,\"dependencies\":[]}");
      // The copy declares the same name, Broken, so two folders claim one mod name.
      File.Copy(DevMods + "/Broken/desc.json", copy + "/desc.json");
      try
      {
        Start(300);

        Assert.True(ModLoader.instance.loadingModsFailed);
        var popup = Object.FindObjectOfType<ErrorPopupViewModel>();
        Assert.True(popup.visible);
        Assert.Contains("A mod named 'Broken' is already at", popup.error);
      }
      finally
      {
        Directory.Delete(DevMods + "/Broken", true);
        Directory.Delete(copy, true);
        Engine.Reset();
      }
    }

    [Fact]
    public void AModsFolderWithoutADescriptionIsSkippedAndTheContentStillLoads()
    {
      string notes = DevMods + "/Notes";
      // The folder is empty and has no desc.json.
      Directory.CreateDirectory(notes);
      try
      {
        List<string> steps = Start(600);

        Assert.Equal("Ready!", steps[steps.Count - 1]);
        Assert.False(ModLoader.instance.loadingModsFailed);
        Assert.Equal(HostAssets.BaseModuleId, GameModuleRepository.instance.currentModule.id);
        Assert.NotNull(GameData.instance.GetAsset<ProductDefinition>("Wheat"));
      }
      finally
      {
        Directory.Delete(notes, true);
        Engine.Reset();
      }
    }
  }
}

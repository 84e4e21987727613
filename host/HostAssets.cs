// The assets that the game loads with Resources.Load and that have no model in ContentCreationModels, made in code
// in their plainest working form: the version asset ("Version") and the game database ("GDB/GDB") with its
// manifests, the game modules, and what the database must hold for the menu. Content with a model ships as JSON
// under StreamingAssets/DevMods and is read by the game's own ModLoader.
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static class HostAssets {
    /// <summary>The base game's module: the one id that DlcManager lets load without a store.</summary>
    public const string BaseModuleId = "92a10bbb-99f4-4aef-96e1-fdac26417c81";

    /// <summary>The DLC module (MainMenu's module2130): it stays behind DlcManager's store check.</summary>
    public const string DlcModuleId = "50d8d32f-4e87-4b6d-86a2-903d8149eb35";

    public static GameModule baseModule { get; private set; }
    public static GameModule dlcModule { get; private set; }

    /// <summary>Makes the assets and registers those the game loads by path.</summary>
    public static void Register() {
      var version = Create<GameVersion>("Version");
      version.releaseType = GameVersion.ReleaseType.PUBLIC;
      version.major = 1;
      version.build = "1";
      version.commitHash = "0";
      version.savegameVersion = 1;
      Resources.Add("Version", version);

      var theme = Create<Theme>("Default");
      theme.displayName = "Default";
      var currencyFormatter = Create<DefaultCurrencyFormatter>("Dollar");

      baseModule = Create<GameModule>("Base");
      baseModule.id = BaseModuleId;
      baseModule.displayName = "Base Game";
      baseModule.shortName = "Base";
      baseModule.theme = theme;
      baseModule.currencyFormatter = currencyFormatter;

      dlcModule = Create<GameModule>("2130");
      dlcModule.id = DlcModuleId;
      dlcModule.displayName = "2130";
      dlcModule.shortName = "2130";
      dlcModule.currencyFormatter = currencyFormatter;

      var playerColors = Create<PlayerColors>("PlayerColors");
      playerColors.colors = new[] {
        new Color(0.2f, 0.4f, 0.9f), new Color(0.9f, 0.3f, 0.2f), new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f),
        new Color(0.6f, 0.3f, 0.8f), new Color(0.2f, 0.8f, 0.8f), new Color(0.9f, 0.5f, 0.1f), new Color(0.6f, 0.6f, 0.6f)
      };

      // The common manifest is always enabled; the base module's manifest only while that module is set.
      var common = Create<GameDataManifest>("Common");
      common.assets.Add(Create<RecipeDatabase>("RecipeDatabase"));
      common.assets.Add(playerColors);
      var baseManifest = Create<GameDataManifest>("BaseModule");
      baseManifest.gameModule = baseModule;
      baseManifest.assets.Add(theme);

      var gameData = Create<GameData>("GDB");
      gameData.commonManifest = common;
      SerializedData.Set(gameData, "_manifests", new List<GameDataManifest> { common, baseManifest });
      Resources.Add("GDB/GDB", gameData);
    }

    private static T Create<T>(string name) where T : ScriptableObject {
      var asset = SerializedData.Fill(ScriptableObject.CreateInstance<T>());
      asset.name = name;
      return asset;
    }
  }
}

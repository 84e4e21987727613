using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.Tests
{
  /// <summary>Gives GameData.instance a fresh runtime copy holding only the given assets.</summary>
  static class TestGameData
  {
    public static GameData Load(params Object[] assets)
    {
      // The game loads its source GameData once from Resources ("GDB/GDB") and keeps it.
      var source = Resources.Load<GameData>("GDB/GDB");
      if (source == null)
      {
        source = ScriptableObject.CreateInstance<GameData>();
        Resources.Add("GDB/GDB", source);
      }
      GameData.InvalidateRuntimeData();
      source.commonManifest = ScriptableObject.CreateInstance<GameDataManifest>();
      foreach (Object asset in assets)
      {
        source.commonManifest.RegisterAsset(asset);
      }
      return GameData.instance;
    }
  }
}

// Stand-in for Harmony 1.x's HarmonyInstance (the game's ModLoader creates one for mods);
// it hands on to HarmonyLib.Harmony of the served Lib.Harmony 2.x package.
namespace Harmony
{
  public class HarmonyInstance
  {
    readonly HarmonyLib.Harmony harmony;

    HarmonyInstance(string id)
    {
      harmony = new HarmonyLib.Harmony(id);
    }

    public static HarmonyInstance Create(string id)
    {
      return new HarmonyInstance(id);
    }
  }
}

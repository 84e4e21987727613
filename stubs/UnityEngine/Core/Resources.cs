// Stand-in for the engine's UnityEngine.Resources: the assets a host registers by path (Resources.Add) are what
// Load/LoadAll return. A GameObject registered this way becomes a prefab asset: out of every scene, without
// lifecycle, kept across scene loads, and copied into scenes by Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public static class Resources {
    private static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

    /// <summary>Host API: registers asset under path (no extension, '/'-separated, e.g. "Materials/tilehighlight").</summary>
    public static void Add(string path, Object asset) {
      if (asset == null) throw new ArgumentNullException(nameof(asset));
      if (asset is GameObject go && !go.m_IsAsset) {
        bool wasActive = go.activeInHierarchy;
        if (go.transform.parent != null) go.transform.SetParentNoNotify(null);
        go.m_IsAsset = true;
        SceneManagement.Scenes.RemoveRoot(go);
        if (wasActive) go.PropagateActivation(false);
      } else {
        asset.m_IsAsset = true;
      }
      s_Assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
    }

    private static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

    private static IEnumerable<Object> Matching(string path, Type type, bool folder) {
      string p = Normalize(path);
      foreach (var entry in s_Assets) {
        if (entry.Value.m_Destroyed) continue;
        bool match = string.Equals(entry.Key, p, StringComparison.OrdinalIgnoreCase) ||
                     folder && (p.Length == 0 || entry.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase));
        if (!match) continue;
        Object found = As(entry.Value, type);
        if (found != null) yield return found;
      }
    }

    /// <summary>The asset as type: itself, or the component of that type on a prefab.</summary>
    private static Object As(Object asset, Type type) {
      if (type.IsInstanceOfType(asset)) return asset;
      if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
      return null;
    }

    public static Object Load(string path) => Load(path, typeof(Object));
    public static Object Load(string path, Type systemTypeInstance) => Matching(path, systemTypeInstance, false).FirstOrDefault();
    public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
    public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
    public static Object[] LoadAll(string path, Type systemTypeInstance) => Matching(path, systemTypeInstance, true).ToArray();
    public static T[] LoadAll<T>(string path) where T : Object => Matching(path, typeof(T), true).Cast<T>().ToArray();

    /// <summary>Every object of type that exists, inactive ones and assets included.</summary>
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.LiveObjects().Where(type.IsInstanceOfType).ToArray();
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveObjects().OfType<T>().ToArray();

    public static AsyncOperation UnloadUnusedAssets() {
      var op = new AsyncOperation();
      op.Complete();
      return op;
    }

    internal static void Clear() => s_Assets.Clear();
  }
}

// Stand-in for the engine's UnityEngine.SceneManagement: scenes are built in code. A host registers a builder per
// scene name (SceneManager.RegisterScene, build index = order of registration); loading a scene destroys every root
// object not kept with DontDestroyOnLoad, then runs the builder, then wakes the new objects (Awake/OnEnable) once all exist.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
  public struct Scene : IEquatable<Scene> {
    internal int m_Handle;

    internal Scene(int handle) { m_Handle = handle; }

    public int handle => m_Handle;
    public bool IsValid() => m_Handle != 0;
    public string name => Scenes.NameOf(m_Handle);
    /// <summary>
    /// The path is made from the name under a fixed folder, unlike Unity, which gives the scene's
    /// actual asset path.
    /// </summary>
    public string path => m_Handle > 0 ? "Assets/Scenes/" + name + ".unity" : "";
    public int buildIndex => m_Handle > 0 ? Scenes.IndexOf(name) : -1;

    public GameObject[] GetRootGameObjects() {
      int handle = m_Handle;
      return Scenes.Roots().Where(go => go.scene.m_Handle == handle).ToArray();
    }

    public void GetRootGameObjects(List<GameObject> rootGameObjects) {
      rootGameObjects.Clear();
      rootGameObjects.AddRange(GetRootGameObjects());
    }

    public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
    public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    public bool Equals(Scene other) => m_Handle == other.m_Handle;
    public override bool Equals(object other) => other is Scene s && Equals(s);
    public override int GetHashCode() => m_Handle;
  }

  public static class SceneManager {
    /// <summary>Host API: registers the code that builds the scene called name (its objects, components and assets).</summary>
    public static void RegisterScene(string name, Action build) => Scenes.Register(name, build);

    public static Scene GetActiveScene() => new Scene(Scenes.activeHandle);

    /// <summary>Loads the scene at the start of the next frame.</summary>
    public static void LoadScene(string sceneName) => Scenes.Request(Scenes.IndexOf(sceneName), sceneName);
    public static void LoadScene(int sceneBuildIndex) => Scenes.Request(sceneBuildIndex, "#" + sceneBuildIndex);
    public static AsyncOperation LoadSceneAsync(string sceneName) => Scenes.Request(Scenes.IndexOf(sceneName), sceneName);
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Scenes.Request(sceneBuildIndex, "#" + sceneBuildIndex);
  }

  /// <summary>Engine side of scenes: root objects, registered builders and pending loads.</summary>
  internal static class Scenes {
    internal const int DontDestroyHandle = -1;
    private static readonly List<KeyValuePair<string, Action>> s_Builders = new List<KeyValuePair<string, Action>>();
    private static readonly List<GameObject> s_Roots = new List<GameObject>();
    private static readonly List<AsyncOperation> s_PendingOps = new List<AsyncOperation>();
    private static int s_PendingIndex = -1;
    internal static int activeHandle = 1;
    private static int s_ActiveIndex = -1;

    internal static void Register(string name, Action build) {
      int index = IndexOf(name);
      if (index >= 0) s_Builders[index] = new KeyValuePair<string, Action>(name, build);
      else s_Builders.Add(new KeyValuePair<string, Action>(name, build));
    }

    internal static int IndexOf(string name) => s_Builders.FindIndex(b => b.Key == name);

    internal static string NameOf(int handle) {
      if (handle == DontDestroyHandle) return "DontDestroyOnLoad";
      // Only the active scene and the DontDestroyOnLoad scene get a name here; any other handle,
      // such as a scene unloaded since, gives an empty string.
      return handle > 0 && s_ActiveIndex >= 0 && handle == activeHandle ? s_Builders[s_ActiveIndex].Key : "";
    }

    internal static Scene SceneOf(GameObject go) {
      GameObject root = go.transform.root.gameObject;
      if (root.m_IsAsset) return default(Scene);
      return new Scene(root.m_DontDestroyOnLoad ? DontDestroyHandle : activeHandle);
    }

    // ---- roots ----

    internal static void AddRoot(GameObject go) {
      if (!s_Roots.Contains(go)) s_Roots.Add(go);
    }

    internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);

    /// <summary>Root objects of the scenes (assets aside), in order.</summary>
    internal static List<GameObject> Roots() => s_Roots.Where(go => !go.m_Destroyed && !go.m_IsAsset).ToList();

    internal static int RootIndex(GameObject go) => Roots().IndexOf(go);

    internal static void SetRootIndex(GameObject go, int index) {
      s_Roots.Remove(go);
      s_Roots.Insert(Mathf.Clamp(index, 0, s_Roots.Count), go);
    }

    // ---- loading ----

    internal static AsyncOperation Request(int index, string label) {
      if (index < 0 || index >= s_Builders.Count) {
        Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        return null;
      }
      s_PendingIndex = index;
      // Progress is set to 0.9 at once, while in Unity it climbs to 0.9 as the scene loads in the
      // background; here nothing loads until ProcessPending runs the builder.
      var op = new AsyncOperation { progress = 0.9f };
      s_PendingOps.Add(op);
      return op;
    }

    /// <summary>Performs a requested load when every operation waiting on it allows activation.</summary>
    internal static void ProcessPending() {
      if (s_PendingIndex < 0 || s_PendingOps.Any(op => !op.allowSceneActivation)) return;
      int index = s_PendingIndex;
      AsyncOperation[] ops = s_PendingOps.ToArray();
      s_PendingIndex = -1;
      s_PendingOps.Clear();
      Load(index);
      foreach (AsyncOperation op in ops) op.Complete();
    }

    private static void Load(int index) {
      foreach (GameObject root in s_Roots.ToArray())
        if (!root.m_Destroyed && !root.m_DontDestroyOnLoad && !root.m_IsAsset) Object.DestroyImmediate(root);
      activeHandle++;
      s_ActiveIndex = index;
      Lifecycle.BeginDefer();
      try {
        s_Builders[index].Value?.Invoke();
      } catch (Exception e) {
        Debug.LogException(e);
      } finally {
        Lifecycle.EndDefer();
      }
    }

    internal static void Reset() {
      s_Roots.Clear();
      s_PendingOps.Clear();
      s_PendingIndex = -1;
      s_ActiveIndex = -1;
      activeHandle = 1;
    }
  }
}

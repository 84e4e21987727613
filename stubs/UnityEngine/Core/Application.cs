// Stand-in for the engine's UnityEngine.Application: paths under the host's folder (the folder of the running
// program), play state, Quit (ends Engine.Run after the current frame), OpenURL (logged only) and the log events
// that Debug raises.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine {
  public enum LogType {
    Error = 0,
    Assert = 1,
    Warning = 2,
    Log = 3,
    Exception = 4
  }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    internal static bool s_QuitRequested;
    internal static bool s_Quit;
    private static string s_DataPath;

    public static event LogCallback logMessageReceived;
    public static event LogCallback logMessageReceivedThreaded;

    public static bool isPlaying => true;
    public static bool isEditor => false;
    public static bool isFocused => true;
    public static int targetFrameRate { get; set; } = -1;

    private static string HostFolder => AppDomain.CurrentDomain.BaseDirectory.Replace('\\', '/').TrimEnd('/');

    /// <summary>The host's data folder: &lt;host folder&gt;/&lt;program name&gt;_Data.</summary>
    public static string dataPath {
      get {
        if (s_DataPath == null) {
          string program = Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";
          s_DataPath = HostFolder + "/" + program + "_Data";
        }
        return s_DataPath;
      }
    }

    public static string streamingAssetsPath => dataPath + "/StreamingAssets";
    public static string persistentDataPath => HostFolder + "/PersistentData";

    /// <summary>Asks the player loop to stop after the current frame.</summary>
    public static void Quit() => s_QuitRequested = true;

    public static void Quit(int exitCode) => Quit();

    public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

    internal static void RaiseLog(string condition, string stackTrace, LogType type, bool mainThread) {
      if (mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
      logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
    }
  }
}

// Stand-in for the engine's UnityEngine.Debug: log messages go to the console (errors and warnings to stderr)
// and to Application.logMessageReceived(Threaded); drawing calls do nothing.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine {
  public static class Debug {
    internal static int s_MainThread = Thread.CurrentThread.ManagedThreadId;

    /// <summary>
    /// This stub fixes the value at false, whereas Unity returns true in the Editor and in
    /// development builds.
    /// </summary>
    public static bool isDebugBuild => false;

    public static void Log(object message) => Write(LogType.Log, message, null);
    /// <summary>
    /// This stub drops the context object here and in every other overload. Unity attaches it to
    /// the console entry so that the object can be selected from the message.
    /// </summary>
    public static void Log(object message, Object context) => Write(LogType.Log, message, null);
    public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
    public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
    public static void LogWarning(object message) => Write(LogType.Warning, message, null);
    public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
    public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
    public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
    public static void LogError(object message) => Write(LogType.Error, message, null);
    public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
    public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
    public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
    public static void LogException(Exception exception) => LogException(exception, null);

    public static void LogException(Exception exception, Object context) =>
      Write(LogType.Exception, exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message, exception?.ToString() ?? "");

    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

    private static void Write(LogType type, object message, string stackTrace) {
      string text = message == null ? "Null" : message.ToString();
      if (stackTrace == null) stackTrace = type == LogType.Error || type == LogType.Assert ? new StackTrace(2, true).ToString() : "";
      switch (type) {
        case LogType.Log:
          Console.Out.WriteLine(text);
          break;
        case LogType.Warning:
          Console.Error.WriteLine("Warning: " + text);
          break;
        case LogType.Exception:
          Console.Error.WriteLine("Exception: " + stackTrace);
          break;
        default:
          Console.Error.WriteLine("Error: " + text);
          break;
      }
      Application.RaiseLog(text, stackTrace, type, Thread.CurrentThread.ManagedThreadId == s_MainThread);
    }
  }
}

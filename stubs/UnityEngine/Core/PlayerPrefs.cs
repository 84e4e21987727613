// Stand-in for the engine's UnityEngine.PlayerPrefs: settings kept in a file, PlayerPrefs.txt under
// Application.persistentDataPath (read on first use, written by Save and when the application quits).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
  public static class PlayerPrefs {
    private static Dictionary<string, object> s_Values;

    private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

    /// <summary>Lines of "kind key value": kind i (int), f (float) or s (string); key and value with '%', ' ', CR and LF escaped as %XX.</summary>
    private static Dictionary<string, object> Values {
      get {
        if (s_Values != null) return s_Values;
        s_Values = new Dictionary<string, object>();
        if (!File.Exists(FilePath)) return s_Values;
        foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
          string[] parts = line.Split(' ');
          if (parts.Length != 3) continue;
          string key = Unescape(parts[1]), value = Unescape(parts[2]);
          switch (parts[0]) {
            case "i": s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
            case "f": s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
            default: s_Values[key] = value; break;
          }
        }
        return s_Values;
      }
    }

    private static string Escape(string s) => s.Replace("%", "%25").Replace(" ", "%20").Replace("\r", "%0D").Replace("\n", "%0A");

    private static string Unescape(string s) {
      var sb = new StringBuilder(s.Length);
      for (int i = 0; i < s.Length; i++) {
        if (s[i] == '%' && i + 2 < s.Length) {
          sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 2), 16));
          i += 2;
        } else {
          sb.Append(s[i]);
        }
      }
      return sb.ToString();
    }

    public static void SetInt(string key, int value) => Values[key] = value;
    public static void SetFloat(string key, float value) => Values[key] = value;
    public static void SetString(string key, string value) => Values[key] = value ?? "";

    public static int GetInt(string key) => GetInt(key, 0);
    public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key) => GetFloat(key, 0f);
    public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
    public static string GetString(string key) => GetString(key, "");
    public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static void DeleteKey(string key) => Values.Remove(key);
    public static void DeleteAll() => Values.Clear();

    public static void Save() {
      if (s_Values == null) return;
      var lines = new List<string>();
      foreach (var entry in s_Values) {
        string kind = entry.Value is int ? "i" : entry.Value is float ? "f" : "s";
        string value = entry.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
        lines.Add(kind + " " + Escape(entry.Key) + " " + Escape(value));
      }
      Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
      File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
    }
  }
}

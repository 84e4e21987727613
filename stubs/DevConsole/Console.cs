// Stand-in for the DevConsole asset's Console: holds the registered commands and the lines logged
// to the console, and runs a typed command line ("name arg1 arg2"). There is no console window.
using System;
using System.Collections.Generic;

namespace DevConsole
{
  public static class Console
  {
    const int MaxLines = 1000;

    static readonly Dictionary<string, CommandBase> commands = new Dictionary<string, CommandBase>(StringComparer.OrdinalIgnoreCase);
    static readonly List<string> lines = new List<string>();

    /// <summary>Called with the command line before a command runs.</summary>
    public static Action<string> executingCommand;

    /// <summary>The last lines logged to the console, oldest first.</summary>
    public static IReadOnlyList<string> loggedLines => lines;

    /// <summary>A command of the same name replaces the earlier one.</summary>
    public static void AddCommand(CommandBase command)
    {
      commands[command.name] = command;
    }

    /// <summary>Runs a typed command line; false, with the reason in the log, when no command has that name or its arguments don't parse.</summary>
    public static bool ExecuteCommand(string commandLine)
    {
      string line = commandLine.Trim();
      int space = line.IndexOf(' ');
      string name = space < 0 ? line : line.Substring(0, space);
      if (!commands.TryGetValue(name, out var command))
      {
        LogError("Unknown command '" + name + "'.");
        return false;
      }
      Action call;
      try
      {
        call = command.Bind(space < 0 ? "" : line.Substring(space + 1).Trim());
      }
      catch (Exception e) when (e is FormatException || e is ArgumentException)
      {
        LogError("Bad command line '" + line + "': " + e.Message);
        return false;
      }
      executingCommand?.Invoke(line);
      call();
      return true;
    }

    public static void Log(string text)
    {
      lines.Add(text);
      if (lines.Count > MaxLines) lines.RemoveAt(0);
    }

    public static void LogInfo(string text)
    {
      Log("[Info] " + text);
    }

    public static void LogWarning(string text)
    {
      Log("[Warning] " + text);
    }

    public static void LogError(string text)
    {
      Log("[Error] " + text);
    }
  }
}

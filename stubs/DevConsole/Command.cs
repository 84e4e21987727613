// Stand-in for the DevConsole asset's commands: a name and the method it runs, with its arguments
// parsed from the command line (separated by spaces; the last one takes the rest of the line). A line
// whose arguments don't parse is refused before the method runs.
using System;
using System.Globalization;

namespace DevConsole
{
  public abstract class CommandBase
  {
    public readonly string name;

    protected CommandBase(string name)
    {
      this.name = name;
    }

    /// <summary>The call that the arguments make; throws FormatException or ArgumentException when they don't parse.</summary>
    internal abstract Action Bind(string arguments);

    /// <summary>Splits the arguments into count values, the last taking what remains.</summary>
    protected static string[] Split(string arguments, int count)
    {
      var parts = arguments.Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < count) throw new ArgumentException("'" + arguments + "': the command takes " + count + " argument(s).");
      return parts;
    }

    protected static T Parse<T>(string text)
    {
      try
      {
        return (T) Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
      }
      catch (Exception e) when (e is InvalidCastException || e is OverflowException)
      {
        throw new FormatException("'" + text.Trim() + "' is no " + typeof(T).Name + ".", e);
      }
    }
  }

  public class Command : CommandBase
  {
    readonly Action method;

    public Command(string name, Action method) : base(name)
    {
      this.method = method;
    }

    internal override Action Bind(string arguments)
    {
      return method;
    }
  }

  public class Command<T> : CommandBase
  {
    readonly Action<T> method;

    public Command(string name, Action<T> method) : base(name)
    {
      this.method = method;
    }

    internal override Action Bind(string arguments)
    {
      T value = Parse<T>(Split(arguments, 1)[0]);
      return () => method(value);
    }
  }

  public class Command<T1, T2> : CommandBase
  {
    readonly Action<T1, T2> method;

    public Command(string name, Action<T1, T2> method) : base(name)
    {
      this.method = method;
    }

    internal override Action Bind(string arguments)
    {
      var parts = Split(arguments, 2);
      T1 first = Parse<T1>(parts[0]);
      T2 second = Parse<T2>(parts[1]);
      return () => method(first, second);
    }
  }
}

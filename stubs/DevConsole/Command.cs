// Stand-in for the DevConsole asset's commands: a name and the method it runs, with its arguments
// parsed from the command line (separated by spaces; the last one takes the rest of the line).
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

    internal abstract void Execute(string arguments);

    /// <summary>Splits the arguments into count values, the last taking what remains.</summary>
    protected static string[] Split(string arguments, int count)
    {
      var parts = arguments.Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < count) throw new ArgumentException("The command takes " + count + " argument(s).");
      return parts;
    }

    protected static T Parse<T>(string text)
    {
      return (T) Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
    }
  }

  public class Command : CommandBase
  {
    readonly Action method;

    public Command(string name, Action method) : base(name)
    {
      this.method = method;
    }

    internal override void Execute(string arguments)
    {
      method();
    }
  }

  public class Command<T> : CommandBase
  {
    readonly Action<T> method;

    public Command(string name, Action<T> method) : base(name)
    {
      this.method = method;
    }

    internal override void Execute(string arguments)
    {
      method(Parse<T>(Split(arguments, 1)[0]));
    }
  }

  public class Command<T1, T2> : CommandBase
  {
    readonly Action<T1, T2> method;

    public Command(string name, Action<T1, T2> method) : base(name)
    {
      this.method = method;
    }

    internal override void Execute(string arguments)
    {
      var parts = Split(arguments, 2);
      method(Parse<T1>(parts[0]), Parse<T2>(parts[1]));
    }
  }
}

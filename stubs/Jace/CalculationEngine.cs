// Stand-in for the Jace formula engine (Jace.CalculationEngine), which no registry serves.
// It parses formula text into a function of named variables and evaluates it in doubles:
// numbers in the engine's culture, variables by name (case-insensitive), + - * / % ^ (power),
// unary minus, parentheses, comparisons and && || (1 for true, 0 for false), the constants
// e and pi, built-in functions and those added with AddFunction. Bad text throws FormatException
// from Build; a variable missing from the arguments throws KeyNotFoundException when evaluated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jace
{
  public class CalculationEngine
  {
    delegate double Node(IDictionary<string, double> variables);

    readonly CultureInfo culture;
    readonly Dictionary<string, Func<double[], double>> functions =
      new Dictionary<string, Func<double[], double>>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, int> arities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public CalculationEngine(CultureInfo cultureInfo)
    {
      culture = cultureInfo ?? CultureInfo.InvariantCulture;
      // Only these ten functions and "if" are built in here. The real Jace engine also has
      // trigonometric functions such as sin, cos and tan. In this stub those names make Build
      // throw FormatException for an unknown function.
      AddBuiltIn("abs", 1, a => Math.Abs(a[0]));
      AddBuiltIn("sqrt", 1, a => Math.Sqrt(a[0]));
      AddBuiltIn("floor", 1, a => Math.Floor(a[0]));
      AddBuiltIn("ceiling", 1, a => Math.Ceiling(a[0]));
      AddBuiltIn("truncate", 1, a => Math.Truncate(a[0]));
      AddBuiltIn("loge", 1, a => Math.Log(a[0]));
      AddBuiltIn("log10", 1, a => Math.Log10(a[0]));
      AddBuiltIn("logn", 2, a => Math.Log(a[0], a[1]));
      AddBuiltIn("min", -1, a => a.Min());
      AddBuiltIn("max", -1, a => a.Max());
    }

    void AddBuiltIn(string name, int arity, Func<double[], double> function)
    {
      functions[name] = function;
      arities[name] = arity;
    }

    public void AddFunction(string functionName, Func<double, double> function)
    {
      AddBuiltIn(functionName, 1, a => function(a[0]));
    }

    /// <summary>Parses the formula once; the returned function evaluates it for given variables.</summary>
    public Func<IDictionary<string, double>, double> Build(string formula)
    {
      // Bad formula text throws FormatException in this stub. The real Jace engine reports syntax
      // errors with its own ParseException.
      if (string.IsNullOrWhiteSpace(formula)) throw new FormatException("The formula is empty.");
      var node = new Parser(this, formula).ParseAll();
      return variables => node(variables);
    }

    static double Lookup(IDictionary<string, double> variables, string name)
    {
      if (variables != null)
      {
        if (variables.TryGetValue(name, out var value)) return value;
        foreach (var pair in variables)
          if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)) return pair.Value;
      }
      if (string.Equals(name, "e", StringComparison.OrdinalIgnoreCase)) return Math.E;
      if (string.Equals(name, "pi", StringComparison.OrdinalIgnoreCase)) return Math.PI;
      // An undefined variable throws KeyNotFoundException in this stub. The real Jace engine
      // throws its VariableNotDefinedException instead.
      throw new KeyNotFoundException("The variable '" + name + "' used in the formula is not defined.");
    }

    static double Truth(bool value) => value ? 1.0 : 0.0;

    /// <summary>Recursive descent, lowest precedence first: || && comparisons + - * / % unary ^.</summary>
    class Parser
    {
      readonly CalculationEngine engine;
      readonly string text;
      int pos;

      public Parser(CalculationEngine engine, string text)
      {
        this.engine = engine;
        this.text = text;
      }

      public Node ParseAll()
      {
        var node = ParseOr();
        SkipSpace();
        if (pos < text.Length) throw Error("unexpected '" + text[pos] + "'");
        return node;
      }

      FormatException Error(string what)
      {
        return new FormatException("Formula '" + text + "': " + what + " at position " + pos + ".");
      }

      void SkipSpace()
      {
        while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
      }

      bool Accept(string token)
      {
        SkipSpace();
        if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0) return false;
        pos += token.Length;
        return true;
      }

      Node ParseOr()
      {
        var left = ParseAnd();
        while (Accept("||"))
        {
          Node l = left, r = ParseAnd();
          left = v => Truth(l(v) != 0 || r(v) != 0);
        }
        return left;
      }

      Node ParseAnd()
      {
        var left = ParseComparison();
        while (Accept("&&"))
        {
          Node l = left, r = ParseComparison();
          left = v => Truth(l(v) != 0 && r(v) != 0);
        }
        return left;
      }

      Node ParseComparison()
      {
        var left = ParseSum();
        while (true)
        {
          Node l = left;
          if (Accept("==")) { var r = ParseSum(); left = v => Truth(l(v) == r(v)); }
          else if (Accept("!=")) { var r = ParseSum(); left = v => Truth(l(v) != r(v)); }
          else if (Accept("<=")) { var r = ParseSum(); left = v => Truth(l(v) <= r(v)); }
          else if (Accept(">=")) { var r = ParseSum(); left = v => Truth(l(v) >= r(v)); }
          else if (Accept("<")) { var r = ParseSum(); left = v => Truth(l(v) < r(v)); }
          else if (Accept(">")) { var r = ParseSum(); left = v => Truth(l(v) > r(v)); }
          else return left;
        }
      }

      Node ParseSum()
      {
        var left = ParseProduct();
        while (true)
        {
          Node l = left;
          if (Accept("+")) { var r = ParseProduct(); left = v => l(v) + r(v); }
          else if (Accept("-")) { var r = ParseProduct(); left = v => l(v) - r(v); }
          else return left;
        }
      }

      Node ParseProduct()
      {
        var left = ParseUnary();
        while (true)
        {
          Node l = left;
          if (Accept("*")) { var r = ParseUnary(); left = v => l(v) * r(v); }
          else if (Accept("/")) { var r = ParseUnary(); left = v => l(v) / r(v); }
          else if (Accept("%")) { var r = ParseUnary(); left = v => l(v) % r(v); }
          else return left;
        }
      }

      Node ParseUnary()
      {
        if (Accept("-"))
        {
          var operand = ParseUnary();
          return v => -operand(v);
        }
        if (Accept("+")) return ParseUnary();
        return ParsePower();
      }

      Node ParsePower()
      {
        var left = ParsePrimary();
        if (!Accept("^")) return left;
        // Right-associative, and binding tighter than a unary minus on its left: -2^2 is -4.
        var right = ParseUnary();
        return v => Math.Pow(left(v), right(v));
      }

      Node ParsePrimary()
      {
        SkipSpace();
        if (pos >= text.Length) throw Error("unexpected end");
        char c = text[pos];
        if (Accept("("))
        {
          var inner = ParseOr();
          if (!Accept(")")) throw Error("')' expected");
          return inner;
        }
        if (char.IsDigit(c) || c == engine.culture.NumberFormat.NumberDecimalSeparator[0]) return ParseNumber();
        if (char.IsLetter(c) || c == '_') return ParseName();
        throw Error("unexpected '" + c + "'");
      }

      Node ParseNumber()
      {
        int start = pos;
        string separator = engine.culture.NumberFormat.NumberDecimalSeparator;
        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
        if (string.CompareOrdinal(text, pos, separator, 0, separator.Length) == 0)
        {
          pos += separator.Length;
          while (pos < text.Length && char.IsDigit(text[pos])) pos++;
        }
        if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
        {
          int exponent = pos + 1;
          if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-')) exponent++;
          if (exponent < text.Length && char.IsDigit(text[exponent]))
          {
            pos = exponent;
            while (pos < text.Length && char.IsDigit(text[pos])) pos++;
          }
        }
        if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, engine.culture, out var value))
          throw Error("bad number '" + text.Substring(start, pos - start) + "'");
        return v => value;
      }

      Node ParseName()
      {
        int start = pos;
        while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
        string name = text.Substring(start, pos - start);
        if (!Accept("(")) return v => Lookup(v, name);

        var arguments = new List<Node>();
        if (!Accept(")"))
        {
          do arguments.Add(ParseOr()); while (Accept(","));
          if (!Accept(")")) throw Error("')' expected");
        }
        if (string.Equals(name, "if", StringComparison.OrdinalIgnoreCase))
        {
          if (arguments.Count != 3) throw Error("if takes 3 arguments");
          Node condition = arguments[0], then = arguments[1], otherwise = arguments[2];
          return v => condition(v) != 0 ? then(v) : otherwise(v);
        }
        if (!engine.functions.TryGetValue(name, out var function)) throw Error("unknown function '" + name + "'");
        int arity = engine.arities[name];
        if (arity >= 0 ? arguments.Count != arity : arguments.Count == 0)
          throw Error("wrong number of arguments to '" + name + "'");
        var nodes = arguments.ToArray();
        return v => {
          var values = new double[nodes.Length];
          for (int i = 0; i < nodes.Length; i++) values[i] = nodes[i](v);
          return function(values);
        };
      }
    }
  }
}

using System;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Formula text from game data, built by the game's CalculationEngine (Jace) and evaluated with named arguments.</summary>
  public class FormulaTests
  {
    static Formula Load(string text)
    {
      var formula = ScriptableObject.CreateInstance<Formula>();
      formula.formula = text;
      formula.OnGameDataLoaded();
      return formula;
    }

    [Fact]
    public void EvaluatesVariablesOperatorsAndCustomFunctions()
    {
      var formula = Load("ceil(Assets / 3) + round(difficulty * 2) ^ 2 - sign(months - 10) * (months % 4)");

      double result = formula.Evaluate(new EndGameScoreFormulaArguments(10, 1.4, 7));

      // ceil(3.33) = 4; round(2.8) = 3, squared 9; sign(-3) = -1 times 7 % 4 = 3.
      Assert.Equal(4 + 9 + 3, result);
    }

    [Fact]
    public void BadFormulaTextThrowsWhenEvaluated()
    {
      var formula = Load("assets * (difficulty +");

      Assert.ThrowsAny<Exception>(() => formula.Evaluate(new EndGameScoreFormulaArguments(10, 1, 7)));
    }
  }
}

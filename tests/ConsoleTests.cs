using System.Linq;
using UnityEngine;
using Xunit;
using Console = DevConsole.Console;

namespace ProjectAutomata.Tests
{
  /// <summary>The developer console: the game's commands run from its command line, and a cheat is remembered.</summary>
  public class ConsoleTests
  {
    [Fact]
    public void ACommandRunFromTheConsoleWorksAndMarksTheGameAsCheatedUnlessItIsNoCheat()
    {
      HostStartTests.Start(600);
      try
      {
        new GameObject("Console").AddComponent<PAConsole>();
        var endGame = new GameObject("EndGameManager").AddComponent<EndGameManager>();
        Engine.Step();

        Assert.True(Console.ExecuteCommand("iworkedhard"));
        Assert.False(endGame.usedCheats);

        InputManager.instance.LockInput();
        Assert.True(Console.ExecuteCommand("force_input_unlock"));
        Assert.False(InputManager.IsInputLocked);
        Assert.True(endGame.usedCheats);

        // The game's log is mirrored into the console.
        Debug.Log("Saved.");
        Assert.EndsWith("[Log]: Saved.", Console.loggedLines.Last());
        Assert.False(Console.ExecuteCommand("no_such_command"));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

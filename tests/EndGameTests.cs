using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The end of a game: its conditions, checked by EndGameManager, open the end-game panel.</summary>
  public class EndGameTests
  {
    [Fact]
    public void ACompanyTakenOverLosesTheGameOnTheEndGamePanelAndThePlayerGoesBackToTheMenu()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        Object.FindObjectOfType<SpeedControlsViewModel>().SetLevel(0);
        Engine.Step();
        FullscreenPanelManager panels = FullscreenPanelManager.instance;
        IActor competitor = AiPlayerManager.instance.aiPlayers.First();

        // A takeover of another company is not the player's end; of the player's own company, it is.
        EventDispatcher.instance.DispatchEvent(new HostileTakeoverEvent(competitor, Player.humanPlayer));
        Engine.Step();
        Assert.False(panels.IsAnyPanelOpen());
        EventDispatcher.instance.DispatchEvent(new HostileTakeoverEvent(Player.humanPlayer, competitor));
        Engine.Step();

        Assert.True(panels.IsPanelOpen("End Game"));
        Assert.True(EndGameManager.instance.gameEnded);
        var ui = panels.GetPanelGameObject("End Game").GetComponent<EndGameUI>();
        Assert.True(ui.isFailure);
        Assert.Equal("Hostile takeover", ui.title);
        // The panel pauses the game behind it.
        Engine.Step();
        Assert.True(SpeedControls.instance.isPaused);
        Assert.Equal(0f, Time.timeScale);

        ui.ReturnToMainMenu();
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}

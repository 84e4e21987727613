/*
 * Lets Escape step back one level at a time in the main menu, outside a game. It closes an open
 * dialog first, then returns the main navigator and then the game-screen navigator to their
 * default entries. Only when none of these applies does it ask to exit.
 */
using UnityEngine;

namespace ProjectAutomata {
  public class MainMenuEscHandler : MonoBehaviour {
    [SerializeField]
    private NavigationMenuUI mainMenuNavigator;

    [SerializeField]
    private NavigationMenuUI gameScreenNavigator;

    private void Update() {
      // Escape is ignored while input is locked, so a press is not handled twice.
      if (InputManager.IsInputLocked) {
        return;
      }

      MainMenu mainMenu = MainMenu.instance;
      if (mainMenu == null || mainMenu.isIngame || !Input.GetKeyDown(KeyCode.Escape)) {
        return;
      }

      if (mainMenu.dialog.gameObject.activeSelf) {
        mainMenu.dialog.Close();
      }
      else if (
        ((bool) mainMenuNavigator)
        && (mainMenuNavigator.currentlySelected != mainMenuNavigator.selectedOnEnable)
      ) {
        mainMenuNavigator.Select(mainMenuNavigator.selectedOnEnable);
      }
      else if (
        ((bool) gameScreenNavigator)
        && (gameScreenNavigator.currentlySelected != gameScreenNavigator.selectedOnEnable)
      ) {
        gameScreenNavigator.Select(gameScreenNavigator.selectedOnEnable);
      }
      else {
        mainMenu.Exit();
      }
    }
  }
}

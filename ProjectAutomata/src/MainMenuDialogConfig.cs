/*
 * Holds the text for each confirmation dialog the menus open. MainMenu passes title, body, option1
 * and option2 to dialog.Open, and the first option runs the confirm action.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class MainMenuDialogConfig : MonoBehaviour
  {
    public DialogConfig exitToMainMenu;

    public DialogConfig exitToDesktop;

    public DialogConfig exitToDesktopInGame;

    public DialogConfig loadSavegameInGame;

    public DialogConfig loadOutdatedSavegame;

    public DialogConfig overwriteSavegame;

    public DialogConfig deleteAllSavegames;

    public DialogConfig resolutionFixer;

    public DialogConfig modsChanged;

    public DialogConfig loadedSavegameMissingMods;

    public DialogConfig loadedSavegameOutdatedMods;

    public DialogConfig loadedSavegameDifferentModule;

    public DialogConfig loadedSavegameMissingModule;

    /// <summary>
    /// Serializable so each dialog's text can be edited per field in the inspector; buttons default
    /// to Yes and No.
    /// </summary>
    [System.Serializable]
    public class DialogConfig
    {
      public string title;

      [TextArea]
      public string body;

      public string option1 = "Yes";

      public string option2 = "No";
    }
  }
}

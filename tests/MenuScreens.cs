using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.Tests
{
  /// <summary>The main menu's screens as the player opens and fills them: the menu's buttons, a screen's rows.</summary>
  internal static class MenuScreens
  {
    /// <summary>Presses the menu's button of a screen (MainMenu.ViewId order: new game, scenarios, scenario editor, options, savegames, mods).</summary>
    internal static GameObject Open(int button) => Select(MainMenu.instance.mainNavigation, button);

    /// <summary>Opens the options screen on one of its tabs (the pages in GameOptionsUI.OptionCategory order, then the key bindings).</summary>
    internal static GameObject OpenOptions(int tab) => Select(Open(3).GetComponentInChildren<NavigationMenuUI>(), tab);

    /// <summary>Clicks the shown button of a navigation's entry (the selected one's button once it is selected) and gives its screen.</summary>
    internal static GameObject Select(NavigationMenuUI navigation, int entry)
    {
      NavigationMenuUI.MenuEntry pressed = navigation.menu[entry];
      TestPlayer.ClickButton(navigation, (pressed.inactive.activeSelf ? pressed.inactive : pressed.active).name);
      return pressed.content.Single();
    }

    /// <summary>Clicks the shown button of that name on the menu (in a game, the pause menu).</summary>
    internal static void Click(string button) => TestPlayer.ClickButton(MainMenu.instance.mainMenuWrappedObject.transform, button);

    /// <summary>Answers the open dialog with its first (1) or second (2) button.</summary>
    internal static void Answer(int option) => TestPlayer.ClickButton(MainMenu.instance.dialog, "Option" + option);

    /// <summary>In a game, opens the pause menu (Escape), presses Main menu and confirms.</summary>
    internal static void LeaveGame()
    {
      MainMenu.instance.Show();
      Click("MainMenu");
      Answer(1);
    }

    /// <summary>The row of a screen that shows a label (the rows show their labels in upper case).</summary>
    internal static T Row<T>(GameObject screen, string label) where T : OptionUI =>
      screen.GetComponentsInChildren<T>().FirstOrDefault(r => r.label.text == label.ToUpper())
      ?? throw new ArgumentException($"{screen.name} shows no row {label}.");

    /// <summary>Steps a row's choice until it shows the value.</summary>
    internal static void Choose(GameObject screen, string label, string value)
    {
      EnumSelectionControl control = Row<EnumOptionUI>(screen, label).selectionControl;
      for (int i = 0; i < control.enumValues.Length && control.valueText.text != value; i++) TestPlayer.ClickButton(control, "Next");
      if (control.valueText.text != value) throw new ArgumentException($"{label} has no value {value} ({string.Join(", ", control.enumValues)}).");
    }
  }
}

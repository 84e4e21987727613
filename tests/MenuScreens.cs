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

    /// <summary>The screen's row of the item, once its list shows it (a list fills on its own update), within 30 seconds.</summary>
    internal static UI.DataBindings.DataBindingListElement ShownRow(Component screen, object item)
    {
      UI.DataBindings.DataBindingListElement row = null;
      if (!TestPlayer.Until(() => row = screen.GetComponentsInChildren<UI.DataBindings.DataBindingListElement>().FirstOrDefault(r => r.cachedObject == item), 30))
        throw new TimeoutException($"{screen.name} shows no row {item}.");
      return row;
    }

    /// <summary>Clicks the screen's row of the item (or the row's button of the given name) once the screen shows it.</summary>
    internal static void ClickRow(Component screen, object item, string button = null)
    {
      ShownRow(screen, item);
      TestPlayer.ClickRow(screen, item, button);
    }

    /// <summary>Clicks the screen's button of the given name once the screen shows it (as its data shows it, on its own update).</summary>
    internal static void Click(Component screen, string button)
    {
      if (!TestPlayer.Until(() => screen.GetComponentsInChildren<UnityEngine.UI.Button>().Any(b => b.name == button), 30))
        throw new TimeoutException($"{screen.name} shows no button {button}.");
      TestPlayer.ClickButton(screen, button);
    }

    /// <summary>Types the text in the field of the given name of the screen's row of the item, and ends the edit.</summary>
    internal static void Type(Component screen, object item, string field, string text)
    {
      TMPro.TMP_InputField input = ShownRow(screen, item).GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == field);
      input.text = text;
      input.onEndEdit.Invoke(text);
    }

    /// <summary>Steps a row's choice until it shows the value.</summary>
    internal static void Choose(GameObject screen, string label, string value)
    {
      EnumSelectionControl control = Row<EnumOptionUI>(screen, label).selectionControl;
      for (int i = 0; i < control.enumValues.Length && control.valueText.text != value; i++) TestPlayer.ClickButton(control, "Next");
      if (control.valueText.text != value) throw new ArgumentException($"{label} has no value {value} ({string.Join(", ", control.enumValues)}).");
    }
  }
}

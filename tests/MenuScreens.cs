using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.Tests
{
  /// <summary>The main menu's screens as the player opens and fills them: the menu's buttons, a screen's rows.</summary>
  internal static class MenuScreens
  {
    /// <summary>Presses the menu's button of a screen (MainMenu.ViewId order: new game, scenarios, scenario editor, options, savegames, mods).</summary>
    internal static GameObject Open(int button)
    {
      NavigationMenuUI navigation = MainMenu.instance.mainNavigation;
      navigation.Select(button);
      return navigation.menu[button].content.Single();
    }

    /// <summary>Opens the options screen on one of its tabs (the pages in GameOptionsUI.OptionCategory order, then the key bindings).</summary>
    internal static GameObject OpenOptions(int tab)
    {
      NavigationMenuUI tabs = Open(3).GetComponentInChildren<NavigationMenuUI>();
      tabs.Select(tab);
      return tabs.menu[tab].content.Single();
    }

    /// <summary>The row of a screen that shows a label (the rows show their labels in upper case).</summary>
    internal static T Row<T>(GameObject screen, string label) where T : OptionUI =>
      screen.GetComponentsInChildren<T>().FirstOrDefault(r => r.label.text == label.ToUpper())
      ?? throw new ArgumentException($"{screen.name} shows no row {label}.");

    /// <summary>Steps a row's choice until it shows the value.</summary>
    internal static void Choose(GameObject screen, string label, string value)
    {
      EnumSelectionControl control = Row<EnumOptionUI>(screen, label).selectionControl;
      for (int i = 0; i < control.enumValues.Length && control.valueText.text != value; i++) control.Next();
      if (control.valueText.text != value) throw new ArgumentException($"{label} has no value {value} ({string.Join(", ", control.enumValues)}).");
    }
  }
}

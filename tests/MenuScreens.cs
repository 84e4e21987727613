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

    /// <summary>The screen's row of the item, once its list shows it (a list fills on its own update), within 30 seconds.</summary>
    internal static UI.DataBindings.DataBindingListElement ShownRow(Component screen, object item)
    {
      var watch = System.Diagnostics.Stopwatch.StartNew();
      for (;; Engine.Step())
      {
        var row = screen.GetComponentsInChildren<UI.DataBindings.DataBindingListElement>().FirstOrDefault(r => r.cachedObject == item);
        if (row) return row;
        if (watch.Elapsed.TotalSeconds > 30) throw new TimeoutException($"{screen.name} shows no row {item}.");
      }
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
      var watch = System.Diagnostics.Stopwatch.StartNew();
      while (!screen.GetComponentsInChildren<UnityEngine.UI.Button>().Any(b => b.name == button))
      {
        if (watch.Elapsed.TotalSeconds > 30) throw new TimeoutException($"{screen.name} shows no button {button}.");
        Engine.Step();
      }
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
      for (int i = 0; i < control.enumValues.Length && control.valueText.text != value; i++) control.Next();
      if (control.valueText.text != value) throw new ArgumentException($"{label} has no value {value} ({string.Join(", ", control.enumValues)}).");
    }
  }
}

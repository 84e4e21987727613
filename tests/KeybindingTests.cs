using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The options' key bindings: a key bound and applied there is saved, and the next start reads it back.</summary>
  public class KeybindingTests
  {
    /// <summary>The player presses a key and lets it go, a frame for each.</summary>
    static void TypeKey(KeyCode key)
    {
      Input.PressKey(key, true);
      Engine.Step();
      Input.PressKey(key, false);
      Engine.Step();
    }

    [Fact]
    public void AKeyBoundOnTheBindingsScreenAfterItsConflictIsConfirmedIsSavedAndReadByTheNextStart()
    {
      string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
      // The bindings file goes to the user's application data folder: here a folder of the test's own.
      string folder = System.IO.Path.Combine(Application.persistentDataPath, "Config");
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
      try
      {
        HostStartTests.Start(600);
        var pause = GameData.instance.GetAsset<InputButton>("Pause");
        var overlay = GameData.instance.GetAsset<InputButton>("PollutionOverlay");
        GameObject screen = MenuScreens.OpenOptions(Enum.GetValues(typeof(GameOptionsUI.OptionCategory)).Length);
        var bindings = screen.GetComponent<KeybindingsOptionsUI>();
        Assert.Equal(new[] { "Game", "Camera", "Interface", "Construction" }, screen.GetComponentsInChildren<KeyBindingCategoryView>().Select(c => c.name.text));
        KeybindingOptionUI row = MenuScreens.Row<KeybindingOptionUI>(screen, pause.displayName);
        Assert.Equal("Space", row.buttonTexts[0].text);

        // The player clicks the row's first key and presses P, which the pollution overlay uses: the screen asks first.
        TestPlayer.ClickButton(row, "Key1");
        Assert.True(bindings.keyBindingPopup.activeSelf);
        TypeKey(KeyCode.P);
        Assert.False(bindings.keyBindingPopup.activeSelf);
        EasyDialog dialog = MainMenu.instance.dialog;
        Assert.Equal($"Already used by <b>{overlay.displayName}</b>. Bind it here as well?", dialog.messageText.text);
        Assert.Equal("Space", row.buttonTexts[0].text);
        MenuScreens.Answer(1);
        Assert.Equal("P", row.buttonTexts[0].text);
        Assert.Equal(KeyCode.Space, InputManager.instance.GetKey(pause, 0).keyCode);
        // Applied, the binding takes effect and is saved.
        TestPlayer.ClickButton(screen.transform, "Apply");
        MenuScreens.Answer(1);
        Assert.Equal(KeyCode.P, InputManager.instance.GetKey(pause, 0).keyCode);
        // The camera's zoom axis (the wheel, no key code) keeps its binding.
        var zoom = GameData.instance.GetAsset<InputButton>("ZoomAxis");
        Assert.Equal(zoom.keys, InputManager.instance.GetKeys(zoom));

        HostStartTests.Start(600, keepSettings: true);
        pause = GameData.instance.GetAsset<InputButton>("Pause");
        overlay = GameData.instance.GetAsset<InputButton>("PollutionOverlay");
        Assert.Equal(new[] { new Key { keyCode = KeyCode.P } }, InputManager.instance.GetKeys(pause));
        Assert.Equal(overlay.keys, InputManager.instance.GetKeys(overlay));
        zoom = GameData.instance.GetAsset<InputButton>("ZoomAxis");
        Assert.Equal(AxisType.ScrollWheel, InputManager.instance.GetKeys(zoom).Single().axisType);
        Assert.Equal(KeyCode.Space, pause.keys[0].keyCode);
        string saved = File.ReadAllText(Directory.GetFiles(folder, "Keybindings.json", SearchOption.AllDirectories).Single());
        Assert.Contains("Pause", saved);
        Assert.DoesNotContain("PollutionOverlay", saved);
      }
      finally
      {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Engine.Reset();
      }
    }
  }
}

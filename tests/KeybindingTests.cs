using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The key bindings screen: a binding changed and applied there is saved, and the next start reads it back.</summary>
  public class KeybindingTests
  {
    static T Add<T>(string name, Transform parent) where T : Component
    {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent);
      return go.AddComponent<T>();
    }

    [Fact]
    public void AKeyBoundOnTheBindingsScreenIsSavedAsAnOverrideAndReadByTheNextStart()
    {
      Engine.Reset();
      string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
      // The bindings file goes to the user's application data folder: here a folder of the test's own.
      string folder = System.IO.Path.Combine(Application.persistentDataPath, "Config");
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
      typeof(InputManager).GetField("_hasInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      try
      {
        var camera = ScriptableObject.CreateInstance<ButtonCategory>();
        camera.name = "Camera";
        InputButton Button(string name, KeyCode key)
        {
          var button = ScriptableObject.CreateInstance<InputButton>();
          button.name = button.displayName = name;
          button.category = camera;
          button.keys = new[] { new Key { keyCode = key } };
          return button;
        }
        InputButton pause = Button("Pause", KeyCode.P), rotate = Button("Rotate", KeyCode.R);
        TestGameData.Load(camera, pause, rotate);

        // The screen's prefabs: a header per category and a row per button, kept out of play.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = Add<KeybindingOptionUI>("Row", prefabs.transform);
        row.label = row.gameObject.AddComponent<TextMeshProUGUI>();
        row.buttonTexts = new TMP_Text[] { Add<TextMeshProUGUI>("Slot1", row.transform), Add<TextMeshProUGUI>("Slot2", row.transform) };
        var header = Add<KeyBindingCategoryView>("Header", prefabs.transform);
        header.name = Add<TextMeshProUGUI>("Name", header.transform);

        var screen = new GameObject("Keybindings", typeof(RectTransform));
        screen.SetActive(false);
        var ui = screen.AddComponent<KeybindingsOptionsUI>();
        ui.prefabs = new[] { new OptionsUI.OptionPrefab { optionType = OptionsUI.OptionType.Keybinding, prefab = row } };
        ui.categoryPrefab = header;
        ui.categoriesParent = ui.optionParent = screen.transform;
        ui.keyBindingPopup = new GameObject("Popup");
        screen.SetActive(true);

        // The row's first slot gets the key as the binder hands it on when one is pressed, then Apply confirms.
        KeybindingOptionUI pauseRow = Array.Find(screen.GetComponentsInChildren<KeybindingOptionUI>(), r => r.inputButton == pause);
        pauseRow.GetValue()[0] = new Key { keyCode = KeyCode.Space };
        ui.SyncUIToLogic();

        // The next start: a new input manager reads the overrides over the buttons' own keys.
        UnityEngine.Object.DestroyImmediate(InputManager.instance.gameObject);
        typeof(InputManager).GetField("_hasInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Assert.Equal(new[] { new Key { keyCode = KeyCode.Space } }, InputManager.instance.GetKeys(pause));
        Assert.Equal(rotate.keys, InputManager.instance.GetKeys(rotate));
        Assert.Equal(KeyCode.P, pause.keys[0].keyCode);
        string saved = File.ReadAllText(Directory.GetFiles(folder, "Keybindings.json", SearchOption.AllDirectories).Single());
        Assert.Contains("Pause", saved);
        Assert.DoesNotContain("Rotate", saved);
      }
      finally
      {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        typeof(InputManager).GetField("_hasInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Engine.Reset();
      }
    }
  }
}

using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The menu's options screen and language popup: what the player applies is kept and applied again at the next start
  /// (by the menu's GameOptionsInitializer); the menu's texts come from the language's .lang tables.
  /// </summary>
  public class OptionsTests
  {
    static readonly string Mod = Application.streamingAssetsPath + "/DevMods/Deutsch";

    /// <summary>A language mod: .lang tables (key, tab, text) and the LanguageData that give them to a language.</summary>
    static void WriteLanguageMod()
    {
      Write("desc.json", "{\"name\":\"Deutsch\",\"version\":1,\"dependencies\":[\"Base\"]}");
      Write("assets/de.lang", "greeting\tHallo\nnewline\tA\\nB\nmainmenudialogconfig.exittodesktop.title\tBeenden\nthebasics.step0.description\tWillkommen!\n" +
        "campaign.assistant.letslookatthemapspol\tSchmutz!\nproductcategory.raw.categoryname\tRoh\n");
      Write("assets/en.lang", "greeting\tHello\nfarewell\tGoodbye\n");
      Write("content/german.json", "{\"type\":\"ProjectAutomata.Language\",\"object\":{\"name\":\"German\",\"keycode\":\"de-DE\",\"displayName\":\"Deutsch\"}}");
      Write("content/strings_de.json", "{\"type\":\"ProjectAutomata.LanguageData\",\"object\":{\"name\":\"StringsDE\",\"language\":\"German\",\"data\":\"de\"}}");
      Write("content/strings_en.json", "{\"type\":\"ProjectAutomata.LanguageData\",\"object\":{\"name\":\"StringsEN\",\"language\":\"English\",\"data\":\"en\"}}");
    }

    static void Write(string file, string text)
    {
      Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Mod + "/" + file));
      File.WriteAllText(Mod + "/" + file, text);
    }

    static string ExitDialogTitle()
    {
      MenuScreens.Click("Quit");
      string title = MainMenu.instance.dialog.headlineText.text;
      MenuScreens.Answer(2);
      return title;
    }

    [Fact]
    public void AVolumeAndALanguageAppliedOnTheOptionsScreenAreKeptAndAppliedAtTheNextStart()
    {
      WriteLanguageMod();
      try
      {
        HostStartTests.Start(600);
        Assert.Equal("en-US", I18n.instance.currentLanguage.keycode);
        Assert.Equal("Quit", ExitDialogTitle());

        // The sound page's slider, dragged to a quarter of its width, applies the volume; the graphics page shows the
        // module's theme.
        GameObject audio = MenuScreens.OpenOptions((int)GameOptionsUI.OptionCategory.Audio);
        FloatSlider slider = MenuScreens.Row<DynamicPercentageOptionUI>(audio, "Master volume").sliderUi;
        var area = (RectTransform)slider.transform;
        var pointer = new UnityEngine.EventSystems.PointerEventData(null) { position = area.TransformPoint(new Vector3(Mathf.Lerp(area.rect.xMin, area.rect.xMax, 0.25f), 0)) };
        slider.OnPointerDown(pointer);
        slider.OnDrag(pointer);
        slider.OnPointerUp(pointer);
        Assert.Equal(0.25f, GameOptions.soundMasterVolume);
        GameObject graphics = MenuScreens.OpenOptions((int)GameOptionsUI.OptionCategory.Graphics);
        Assert.Equal("Default", MenuScreens.Row<EnumOptionUI>(graphics, "Theme").selectionControl.valueText.text);
        // The interface page's language, applied: the menu's texts switch at once.
        GameObject page = MenuScreens.OpenOptions((int)GameOptionsUI.OptionCategory.Interface);
        MenuScreens.Choose(page, "Language", "Deutsch");
        Assert.Equal("en-US", I18n.instance.currentLanguage.keycode);
        TestPlayer.ClickButton(page.transform, "Apply");
        Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
        Assert.Equal("Beenden", ExitDialogTitle());

        HostStartTests.Start(600, keepSettings: true);

        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
        Assert.Equal("Beenden", ExitDialogTitle());
        Assert.Equal("Hallo", I18n.Get("greeting"));
        Assert.Equal("A\nB", I18n.Get("newline"));
        // What the language lacks comes from English, else from the caller.
        Assert.Equal("Goodbye", I18n.Get("farewell"));
        Assert.Equal("Not now", MainMenu.instance.dialogs.modsChanged.option2);
        Assert.Equal("?", I18n.Get("missing", "?"));
        // The tutorial's, the campaign's and the game database's texts in the language, then in English again.
        string[] Texts() => new[] { Host.HostContent.tutorial.steps[0].description, Host.HostAssets.baseModule.assistantCampaign.steps[0].description, GameData.instance.GetAsset<ProductCategory>("Raw").categoryName };
        Assert.Equal(new[] { "Willkommen!", "Schmutz!", "Roh" }, Texts());
        page = MenuScreens.OpenOptions((int)GameOptionsUI.OptionCategory.Interface);
        MenuScreens.Choose(page, "Language", "English");
        TestPlayer.ClickButton(page.transform, "Apply");
        Assert.Equal(new[] { "Welcome! Press Next to begin.", "Let's look at the map's pollution.", "Raw" }, Texts());
      }
      finally
      {
        Directory.Delete(Mod, true);
        Engine.Reset();
      }
    }

    [Fact]
    public void TheFirstStartAsksForALanguageAmongThoseTheContentAndModsGiveAndTheNextDoesNot()
    {
      WriteLanguageMod();
      try
      {
        HostStartTests.Start(600);
        var popup = Object.FindObjectOfType<LanguageSelectionPopup>();
        Assert.True(popup.popup.activeSelf);
        LanguageSelectionButtonViewModel[] buttons = popup.popup.GetComponentsInChildren<LanguageSelectionButtonViewModel>();
        Assert.Equal(new[] { "English", "Deutsch" }, buttons.Select(b => b.language.displayName));
        Assert.True(buttons[0].isSelected);

        // The player picks Deutsch and confirms: the language is loaded at once and the popup closes.
        buttons[1].GetComponent<Button>().onClick.Invoke();
        Assert.True(buttons[1].isSelected && !buttons[0].isSelected);
        TestPlayer.ClickButton(popup.popup.transform, "OK");
        Assert.False(popup.popup.activeSelf);
        Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);

        HostStartTests.Start(600, keepSettings: true);
        Assert.False(Object.FindObjectOfType<LanguageSelectionPopup>().popup.activeSelf);
        Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
        // The tutorial started from the menu shows the language's text for its first step.
        MenuScreens.Click(MainMenu.instance.tutorials[0].name);
        SavegameTests.WaitForGame(null);
        Assert.Equal("Willkommen!", Resources.FindObjectsOfTypeAll<TutorialViewModel>().Single().stepDescription);
      }
      finally
      {
        Directory.Delete(Mod, true);
        Engine.Reset();
      }
    }
  }
}

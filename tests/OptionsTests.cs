using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The player's options, applied at the next start by the menu's GameOptionsInitializer, and the game's languages.</summary>
  public class OptionsTests
  {
    static readonly string Mod = Application.streamingAssetsPath + "/DevMods/Deutsch";

    static void Write(string file, string text)
    {
      Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Mod + "/" + file));
      File.WriteAllText(Mod + "/" + file, text);
    }

    [Fact]
    public void TheNextStartAppliesTheChosenVolumeAndLanguageWhoseLangFileGivesTheStringsOverEnglish()
    {
      // A language mod: .lang tables (key, tab, text) and the LanguageData that give them to a language.
      Write("desc.json", "{\"name\":\"Deutsch\",\"version\":1,\"dependencies\":[\"Base\"]}");
      Write("assets/de.lang", "greeting\tHallo\nnewline\tA\\nB\n");
      Write("assets/en.lang", "greeting\tHello\nfarewell\tGoodbye\n");
      Write("content/german.json", "{\"type\":\"ProjectAutomata.Language\",\"object\":{\"name\":\"German\",\"keycode\":\"de-DE\",\"displayName\":\"Deutsch\"}}");
      Write("content/strings_de.json", "{\"type\":\"ProjectAutomata.LanguageData\",\"object\":{\"name\":\"StringsDE\",\"language\":\"German\",\"data\":\"de\"}}");
      Write("content/strings_en.json", "{\"type\":\"ProjectAutomata.LanguageData\",\"object\":{\"name\":\"StringsEN\",\"language\":\"English\",\"data\":\"en\"}}");
      try
      {
        HostStartTests.Start(600);
        Assert.Equal("en-US", I18n.instance.currentLanguage.keycode);
        Assert.Equal("Hello", I18n.Get("greeting"));
        GameOptions.language = I18n.GetLanguages().First(l => l.keycode == "de-DE");
        GameOptions.soundMasterVolume = 0.25f;

        HostStartTests.Start(600, keepSettings: true);

        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
        Assert.Equal("Hallo", I18n.Get("greeting"));
        Assert.Equal("A\nB", I18n.Get("newline"));
        Assert.Equal("Goodbye", I18n.Get("farewell"));
        Assert.Equal("?", I18n.Get("missing", "?"));
      }
      finally
      {
        Directory.Delete(Mod, true);
        Engine.Reset();
      }
    }
  }
}

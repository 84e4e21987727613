/*
 * Main-menu popup shown until a language has been confirmed. The choice is stored in PlayerPrefs
 * as 1, and a missing key reads as 0, so a first launch shows the popup.
 */
using UnityEngine;

namespace ProjectAutomata
{
public class LanguageSelectionPopup : MainMenuPopupController
{
    private const string LANGUAGE_WAS_SELECTED_KEY = "LANGUAGE_WAS_SELECTED_KEY";

    public bool languageWasSelected
    {
        get => PlayerPrefs.GetInt(LANGUAGE_WAS_SELECTED_KEY, defaultValue:0) != 0;
        private set => PlayerPrefs.SetInt(LANGUAGE_WAS_SELECTED_KEY, value? 1 : 0);
    }

    public void RememberLanguageWasSelected()
    {
        languageWasSelected = true;
    }

    protected override bool ShouldDisplayPopup() => !languageWasSelected;
    protected override void OnPopupDisplayed() { }
}
}

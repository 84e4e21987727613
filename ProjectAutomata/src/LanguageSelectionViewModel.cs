/*
 * Drives the language popup. Awake gathers the child buttons, routes their clicks to
 * SelectLanguage and preselects defaultLanguage. SelectLanguage only marks the pending choice,
 * while ConfirmSelection applies it to GameOptions and I18n, records that a language was chosen
 * and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
public class LanguageSelectionViewModel : MonoBehaviour
{
    private List<LanguageSelectionButtonViewModel> _buttons;

    public Language language { get; private set; }

    public LanguageSelectionPopup languagePopup;
    
    [GameDataObjectProperty(typeof(Language))]
    public Language defaultLanguage;
    
    public void SelectLanguage(Language language)
    {
        // A null language leaves the previous choice and the button states unchanged.
        if (!language)
        {
            return;
        }

        this.language = language;

        //update button states
        foreach (var button in _buttons)
        {
            button.isSelected = button.language == this.language;
        }
    }

    public void ConfirmSelection()
    {
        if (!language)
        {
            return;
        }

        //apply language and close
        GameOptions.language = language;
        I18n.LoadLanguage(language);
        // Recorded before closing, so ShouldDisplayPopup keeps the popup hidden from then on.
        languagePopup.RememberLanguageWasSelected();
        languagePopup.ClosePopup();
    }

    private void Awake()
    {
        _buttons = new List<LanguageSelectionButtonViewModel>();
        GetComponentsInChildren(_buttons);

        foreach (var button in _buttons)
        {
            button.onLanguageSelected.AddListener(SelectLanguage);
        }

        SelectLanguage(defaultLanguage);
    }
}
}

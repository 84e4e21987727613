/*
 * One language button on the selection screen. A click raises onLanguageSelected with the button's
 * language, and the owning view sets isSelected, which switches between a normal-state child and a
 * selected-state child. The Button is looked up on the same GameObject in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
public class LanguageSelectionButtonViewModel : MonoBehaviour
{
    private Button _button;
    private bool _isSelected;

    [GameDataObjectProperty(typeof(Language))]
    public Language language;
    [FormerlySerializedAs("_normalStateEnabledUi")]
    public Transform normalStateEnabledUi;
    [FormerlySerializedAs("_selectedStateEnabledUi")]
    public Transform selectedStateEnabledUi;

    public LanguageSelectedUnityEvent onLanguageSelected;

    [Serializable]
    public class LanguageSelectedUnityEvent : UnityEvent<Language> { }

    public bool isSelected
    {
        get => _isSelected;
        set
        {
            // The UI is refreshed only on an actual change, which is why Awake syncs it once
            // explicitly.
            if (_isSelected != value)
            {
                _isSelected = value;
                UpdatedUi();
            }
        }
    }

    private void UpdatedUi()
    {
        if (normalStateEnabledUi)
        {
            normalStateEnabledUi.gameObject.SetActive(!isSelected);
        }

        if (selectedStateEnabledUi)
        {
            selectedStateEnabledUi.gameObject.SetActive(isSelected);
        }
    }

    private void Awake()
    {
        _button = GetComponent<Button>();
        if (!_button)
        {
            Debug.LogErrorFormat("No UGUI button found on {0}!", name);
            return;
        }

        _button.onClick.AddListener(() =>
        {
            // A button with no language assigned does nothing when clicked.
            if (!language)
            {
                return;
            }
            onLanguageSelected.Invoke(language);
        });

        UpdatedUi();
    }
}
}

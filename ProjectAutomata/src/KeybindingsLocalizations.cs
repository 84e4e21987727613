/*
 * ScriptableObject holding localized strings for three keybinding dialogs, resetToDefault,
 * duplicateKey and keybindingAppy, each with a title, a message and an option.
 */
namespace ProjectAutomata
{
using UnityEngine;

[LocalizedType]
[CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Keybindings Localizations")]
public class KeybindingsLocalizations : ScriptableObject
{
    public string resetToDefaultTitle;

    public string resetToDefaultMessage;

    public string resetToDefaultOption;
    public string duplicateKeyTitle;
    public string duplicateKeyMessage;
    public string duplicateKeyOption;
    public string keybindingAppyTitle;
    public string keybindingAppyMessage;
    public string keybindingAppyOption;
}
}

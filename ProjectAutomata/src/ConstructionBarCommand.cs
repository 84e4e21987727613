/*
 * Defines a construction bar command as an editable data asset: its id, display name, tooltip
 * text, hotkey, icon, sound, sort order and a behaviour reference. Execute, IsEnabled, IsActive
 * and IsVisible forward to the static ConstructionBar, which decides the result for this command.
 * The tooltip text, with the hotkey appended, is built on first read and then reused.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Command", menuName = "Rise of Industry/UI/Construction Bar/Command")]
    public class ConstructionBarCommand : ScriptableObject
    {
        [NonLocalizedField]
        public string commandId = "new-command";
        public string commandName = "New Command";
        [NonSerialized, NonLocalizedField]
        private string _cachedTooltip;
        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo help;
        public bool showHelpOnAllLocked;
        [SerializeField, TextArea]
        private string _tooltip;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton hotkeyButton;
        public Vector2 iconSize = new Vector2(50, 50);
        public ThemedSVGAsset svgIcon;
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent executeAudioClip;
        public int uiOrder;
        public bool executable = true;
        public ConstructionBarCommandBehaviour behaviour;

        public string cachedTooltip
        {
            get
            {
                // The tooltip is built once and kept, but an empty result is rebuilt on every
                // read. Example: with no _tooltip, name "Roads" and a bound hotkey, it becomes
                // "Roads (" plus the key text plus ")".
                if (string.IsNullOrEmpty(_cachedTooltip))
                {
                    _cachedTooltip = string.IsNullOrEmpty(_tooltip) ? commandName : _tooltip;
                    if (hotkeyButton && InputManager.HasKey(hotkeyButton))
                        _cachedTooltip += " (" + InputManager.ToString(hotkeyButton) + ")";
                }

                return _cachedTooltip;
            }
        }

        public void Execute(bool fromHotkey)
        {
            // A non-executable command does nothing: no bar call and no sound.
            if (!executable)
                return;

            ConstructionBar.Execute(this, fromHotkey);

            if (executeAudioClip != null) SoundManager.instance.PlayOneShot(executeAudioClip, null, GameOptions.soundUiVolume);
        }

        /// <summary>
        /// Non-executable commands always count as enabled and never as active, whatever the bar
        /// reports.
        /// </summary>
        public bool IsEnabled() { return !executable || ConstructionBar.IsEnabled(this); }

        public bool IsActive() { return executable && ConstructionBar.IsActive(this); }

        public bool IsVisible() { return ConstructionBar.IsVisible(this); }
    }
}

/*
 * Shows and hides a help panel in step with HelpManager's show and hide events. Awake subscribes
 * to both events on the manager's instance, and OnDestroy unsubscribes. On show, the panel's
 * context object is enabled, its text gets the arguments substituted in, and the image is set and
 * the open sound plays; hide undoes the visibility and image. A right-click or Close asks the
 * manager to close the info, and DismissGlobal dismisses whatever info the manager has active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace ProjectAutomata
{
    public class HelpInfoViewModel : MonoBehaviour, IPointerDownHandler
    {
        [GameDataObjectProperty(typeof(AudioEvent))]
        public ThemedAudioEvent openAudioEvent;
        /// <summary>
        /// Cached so OnDestroy unsubscribes from the same instance Awake subscribed to.
        /// </summary>
        HelpManager helpManager;
        /// <summary>
        /// The target object to enable/disable.
        /// </summary>
        public GameObject context;
        public string infoText { get; set; }
        public bool hasImage { get; set; }
        public Texture image { get; set; }
        /// <summary>
        /// HelpManager.instance must already exist when this runs.
        /// </summary>
        void Awake()
        {
            helpManager = HelpManager.instance;
            helpManager.onInfoShownEvent += OnHelpShow;
            helpManager.onInfoHideEvent += OnHelpHide;
        }
        void OnDestroy()
        {
            // Unsubscribing is skipped when the cached manager tests false.
            if (helpManager) {
                helpManager.onInfoShownEvent -= OnHelpShow;
                helpManager.onInfoHideEvent -= OnHelpHide;
            }
        }
        public void Close()
        {
            HelpManager.instance.CloseInfo();
        }
        public void OnHelpShow(HelpInfo info, IDictionary<string, object> arguments)
        {
            // A controller on the context object takes precedence; SetActive is only the fallback.
            IDisableController ctrl = context.GetComponent<IDisableController>();
            if (ctrl != null) {
                ctrl.SetEnabled(true);
            } else {
                context.SetActive(true);
            }
            // Placeholders in the info text are filled from arguments, with
            // InputManager.ButtonMatchReplacer passed as the replacer.
            infoText = Utils.ReplaceParameters(info.info, arguments, InputManager.ButtonMatchReplacer);
            // The Texture converts to bool, so hasImage is true only when an image is set and
            // still exists.
            hasImage = info.image;
            image = info.image;
            SoundManager.instance.PlayOneShot(openAudioEvent, null, GameOptions.soundUiVolume);
        }
        public void OnHelpHide()
        {
            IDisableController ctrl = context.GetComponent<IDisableController>();
            if (ctrl != null) {
                ctrl.SetEnabled(false);
            } else {
                context.SetActive(false);
            }
            hasImage = false;
            image = null;
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            // Only right-clicks close; other buttons are ignored.
            if (eventData.button == PointerEventData.InputButton.Right) {
                Close();
            }
        }
        /// <summary>
        /// Marked for code analysis as called implicitly, not from code.
        /// </summary>
        [UsedImplicitly]
        public void DismissGlobal()
        {
            var manager = HelpManager.instance;
            manager.DismissGlobal(manager.activeInfo);
        }
    }
}

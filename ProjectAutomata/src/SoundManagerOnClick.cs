/*
 * Plays a sound at UI volume on pointer click, preferring overrideEvent, then overrideClip, then
 * the OnClick entry of the UI clip set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    public class SoundManagerOnClick : MonoBehaviour, IPointerClickHandler {
        public AudioClip overrideClip;
        public AudioEvent overrideEvent;

        public void OnPointerClick(PointerEventData eventData) {
            if (overrideEvent != null) {
                SoundManager.instance.PlayOneShot(overrideEvent, null, GameOptions.soundUiVolume);
                return;
            }

            // AudioClip is a Unity object, so this comparison also treats a destroyed clip as
            // null.
            if (overrideClip != null) {
                SoundManager.instance.PlayOneShot(overrideClip, null, GameOptions.soundUiVolume);
                return;
            }

            SoundManager.instance.PlayOneShot(SoundManagerClipSetUI.SOUNDKEY_ONCLICK, SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
        }
    }
}

/*
 * Plays a sound at UI volume when the pointer enters, using overrideClip if it is assigned and
 * otherwise the OnHover entry of the UI clip set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    public class SoundManagerOnHover : MonoBehaviour, IPointerEnterHandler {
        public AudioClip overrideClip;

        public void OnPointerEnter(PointerEventData eventData) {
            if (overrideClip != null) {
                SoundManager.instance.PlayOneShot(overrideClip, null, GameOptions.soundUiVolume);
                return;
            }

            SoundManager.instance.PlayOneShot(SoundManagerClipSetUI.SOUNDKEY_ONHOVER, SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
        }
    }
}

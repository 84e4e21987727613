/*
 * Plays the assigned clip through the shared SoundManager at UI volume when this UI element is
 * clicked. Nothing happens if no clip is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class PlayClipOnClick : MonoBehaviour, IPointerClickHandler
    {
        public AudioClip clip;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!clip) return;

            SoundManager.instance.PlayOneShot(clip, null, GameOptions.soundUiVolume);
        }
    }
}

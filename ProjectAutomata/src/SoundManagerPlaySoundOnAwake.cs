/*
 * Plays clip once through SoundManager when the object awakes.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class SoundManagerPlaySoundOnAwake : MonoBehaviour {
        public AudioClip clip;

        private void Awake() {
            SoundManager.instance.PlayOneShot(clip, null);
        }
    }
}

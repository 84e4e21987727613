/*
 * Asset listing the UI sounds; GetClips maps the four SOUNDKEY constants to their AudioEvent
 * fields. SoundManagerOnClick and SoundManagerOnHover play the click and hover keys through
 * SoundManager.SoundClipSets.UI.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(fileName = "AudioClipNamedSetPA.asset", menuName = "Audio/Audio Clip Set - UI", order = 1)]
    public class SoundManagerClipSetUI : SoundManagerClipSet {

        public const string SOUNDKEY_ONCLICK = "OnClick";
        public const string SOUNDKEY_ONHOVER = "OnHover";
        public const string SOUNDKEY_TYPED = "OnTyped";
        public const string SOUNDKEY_FINISHED_TYPING = "OnFinishedTyped";

        public AudioEvent onClick;

        public AudioEvent onHover;

        public AudioEvent onType;

        public AudioEvent onFinishTyping;

        public override Dictionary<string, AudioEvent> GetClips() {
            // Built on the first call and cached in clips, so later field changes aren't
            // reflected.
            if (clips == null) {
                clips = new Dictionary<string, AudioEvent>();

                clips.Add(SOUNDKEY_ONCLICK, onClick);
                clips.Add(SOUNDKEY_ONHOVER, onHover);
                clips.Add(SOUNDKEY_TYPED, onType);
                clips.Add(SOUNDKEY_FINISHED_TYPING, onFinishTyping);
            }

            return clips;
        }
    }
}

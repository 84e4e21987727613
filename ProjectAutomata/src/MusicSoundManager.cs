/*
 * Plays background music. A coroutine first plays an optional intro clip. It then loops forever
 * through a shuffled copy of the current themed playlist, leaving out clips removed at runtime,
 * and starts each clip once the previous one stops. Each frame, Update moves the music volume
 * toward a target at a rate set by the fade time and scales it by the music volume option. It also
 * restarts the coroutine whenever the playlist asset is reassigned. Restart and RestartFrom stop
 * every coroutine before starting a new one, so only one playback loop runs at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class MusicSoundManager : ManagerBehaviour<MusicSoundManager>
    {
        [Header("Audio Source")]
        public AudioSource audioSource;

        public float fadeInTime = 10f;
        public float fadeOutTime = 2f;
        /// <summary>
        /// Seconds for a full 0-to-1 volume change. It is set to fadeInTime or fadeOutTime,
        /// depending on which fade was started last.
        /// </summary>
        float _fadeTime = 5f;

        /// <summary>
        /// The playlist the running loop was started for. Update compares it with musicPlaylist to
        /// spot a swap.
        /// </summary>
        ThemedMusicPlaylist _lastMusicPlaylist;

        [Header("Music")]
        public ThemedAudioClip introClip;
        public ThemedMusicPlaylist musicPlaylist;

        [Header("Debug")]
        public AudioClip currentClip;
        public float clipTime;
        public List<AudioClip> playlist;

        /// <summary>
        /// Clips kept out of every later rebuild of playlist, so a removal survives restarts.
        /// </summary>
        readonly HashSet<AudioClip> _removedClips = new HashSet<AudioClip>();

        IEnumerator PlayAllClipsAsync(AudioClip intro)
        {
            playlist.Clear();
            foreach (var c in musicPlaylist.value.musicClips)
            {
                if (!_removedClips.Contains(c))
                    playlist.Add(c);
            }
            playlist.Shuffle(false);

            // Each restart fades in from silence.
            _currentVolume = 0;
            _targetVolume = 1;

            _fadeTime = fadeInTime;

            if (intro)
            {
                PlayClip(intro);
                yield return new WaitUntil(() => !audioSource.isPlaying);
            }

            var currentClipIndex = 0;
            while (true)
            {
                AudioClip clip = null;
                // Null entries are skipped one per frame, because each pass yields. The index
                // wraps around, so with 3 clips it runs 0, 1, 2, 0.
                while(!clip)
                {
                    clip = playlist[currentClipIndex];

                    currentClipIndex = (currentClipIndex + 1) % playlist.Count;

                    yield return null;
                }

                PlayClip(clip);

                // Any stop ends this wait, so NextClip's audioSource.Stop moves the loop on to the
                // next clip.
                yield return new WaitUntil(()=> !audioSource.isPlaying);

                clip = null;
            }
        }

        void PlayClip(AudioClip clip)
        {
            audioSource.clip = clip;
            audioSource.time = 0;
            audioSource.Play();

            currentClip = clip;
        }

        public void RestartFrom(AudioClip clip)
        {
            StopAllCoroutines();
            StartCoroutine(PlayAllClipsAsync(clip));
        }

        public void Restart()
        {
            StopAllCoroutines();
            StartCoroutine(PlayAllClipsAsync(introClip));
            // Recorded so that Update restarts again only when musicPlaylist is reassigned.
            _lastMusicPlaylist = musicPlaylist;
        }


        void Start()
        {
            Restart();
        }

        public void Fadeout()
        {
            _fadeTime = fadeOutTime;
            _targetVolume = 0;
        }

        private void Update()
        {
            if (!Mathf.Approximately(_currentVolume, _targetVolume))
                _currentVolume = Mathf.MoveTowards(_currentVolume, _targetVolume, Time.unscaledDeltaTime / _fadeTime);

            audioSource.volume = (_currentVolume) * GameOptions.soundMusicVolume;

            if (_lastMusicPlaylist != musicPlaylist)
                Restart();
        }

        float _targetVolume;
        float _currentVolume;

        #region Menu Items

        [ContextMenu("Next Clip")]
        public void NextClip()
        {
            audioSource.Stop();
        }

        [ContextMenu("Move to Clip End")]
        public void MoveToClipEnd()
        {
            audioSource.time = audioSource.clip.length - 3;
        }

        [ContextMenu("Next Clip", true)]
        [ContextMenu("Move to Clip End", true)]
        public bool ValidateMenuItems()
        {
            return Application.isPlaying && audioSource && audioSource.isPlaying;
        }

        #endregion

        public void RemoveMusicClip(AudioClip clip)
        {
            // Removing the clip from playlist keeps the running loop from picking it again.
            // _removedClips keeps it out after any restart.
            playlist.Remove(clip);
            _removedClips.Add(clip);
            if (currentClip == clip)
            {
                // If the removed clip is the one playing, playback restarts from the intro with a
                // new shuffle.
                RestartFrom(introClip);
            }
        }

    }
}

/*
 * Persistent singleton that plays one-shot sound effects and manages audio mixer snapshots. Each
 * one-shot takes a pooled AudioSource and plays an AudioEvent or clip on it. A coroutine then
 * waits for the source to stop, resets its volume and pitch, and returns it to the pool. Named
 * sounds are looked up in the UI or build-mode clip set, which are loaded from game data on demand
 * and reloaded on each theme change. Pushed snapshots form a stack whose top is active, and the
 * default snapshot applies when the stack is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace ProjectAutomata
{
    public class SoundManager : MonoBehaviour
    {
        public enum SoundClipSets
        {
            UI,
            BuildMode
        }

        private SoundManagerClipSet clipSetUI;
        private SoundManagerClipSet clipSetBuildMode;

        public AudioMixerSnapshot defaultSnapshot;
        public AudioMixerSnapshot buildingPanelSnapshot;
        public AudioMixerSnapshot[] speedSnapshots;

        private static SoundManager _instance;

        public static SoundManager instance
        {
            get { return _instance; }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            // A second instance destroys only this component. The first instance stays the
            // singleton, and the duplicate's object is left alive.
            if (_instance != this)
            {
                Destroy(this);
            }
            else
            {
                DontDestroyOnLoad(gameObject);
                // Pooled sources are created as children of this object, so they persist across
                // scene loads with it.
                audioSourcePool = new ObjectPool<AudioSource>(()=> new GameObject("AudioSource"){transform = {parent = transform}}.AddComponent<AudioSource>(), null, null);
            }

            ThemeManager.themeChanged += OnThemeChanged;
        }

        private void OnDestroy()
        {
            ThemeManager.themeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged(Theme theme)
        {
            InitializeSets();
        }

        private void InitializeSets()
        {
            clipSetUI = GameData.instance.GetAssets<SoundManagerClipSetUI>().FirstOrDefault();
            clipSetBuildMode = GameData.instance.GetAssets<SoundManagerClipSetBuildMode>().FirstOrDefault();
        }

        private SoundManagerClipSet GetClipSet(SoundClipSets clipSet)
        {
            // Reloads both sets if either one is missing, for example before any theme change has
            // happened.
            if (!clipSetUI || !clipSetBuildMode)
            {
                InitializeSets();
            }

            switch (clipSet)
            {
                case SoundClipSets.UI:
                    return clipSetUI;
                case SoundClipSets.BuildMode:
                    return clipSetBuildMode;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Plays an AudioEvent on a pooled AudioSource
        /// </summary>
        /// <param name="audio"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public void PlayOneShot(AudioEvent audio, Vector3? position = null, float volume = 1f, int seed = 0)
        {
            if (audio == null)
            {
                Debug.LogError("No AudioEvent");
                return;
            }
                AudioSource source = audioSourcePool.Get();

                if (position != null)
                {
                    source.transform.position = position.Value; //set position manually because audio is progrecurally setted while playing
                }
                // Without a position, the pooled source plays from wherever it was last placed.
                audio.Play(source, 0, volume);
            

            StartCoroutine(ReturnToPoolAfterPlayDone(source));  //wait for audio to end and return AudioSource to the pool
        }

        public void PlayOneShot2D(string clipName, SoundClipSets clipSet, float volume = 1)
        {
            // Volume is passed by name, so position stays null.
            PlayOneShot(clipName, clipSet, volume: volume);
        }

        public void PlayOneShot(string clipName, SoundClipSets clipSet, Vector3? position = null, float volume = 1)
        {
            var soundH = GetClipSet(clipSet);
            if (soundH != null)
            {
                // An unknown name or a missing set logs an error and plays nothing.
                if (soundH.GetClips().ContainsKey(clipName))
                {
                    PlayOneShot(soundH.GetClips()[clipName], position, volume);
                }
                else
                    Debug.LogError("This clip set does not contain given sound name.");
            }
            else
            {
                Debug.LogError("No clips for the given clip set!.");
            }
        }

        private ObjectPool<AudioSource> audioSourcePool;

        /// <summary>
        /// Plays SoundScriptableObjects.AudioClip
        ///Pools AudioSources to accomodate same time sounds
        /// </summary>
        /// <param name="clip"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public void PlayOneShot(AudioClip clip, Vector3? position = null, float volume = 1)
        {
            if (clip == null)
            {
                Debug.LogError("No Clip Provided!");
            }
            AudioSource source = audioSourcePool.Get();
            source.volume = volume;
            if (position != null)
            {
                source.transform.position = position.Value; //set position manually because audio is progrecurally setted while playing
                // With a position, the clip is assigned and played at that spot. Otherwise it is
                // played as a one-shot from the source's current place.
                source.clip = clip;
                source.Play();
            }
            else
            {
                source.PlayOneShot(clip);
            }

            StartCoroutine(ReturnToPoolAfterPlayDone(source));  //wait for audio to end and return AudioSource to the pool
        }

        IEnumerator<WaitUntil> ReturnToPoolAfterPlayDone(AudioSource source)
        {
            // The condition is checked once per frame until the source stops.
            yield return new WaitUntil(delegate { return !source.isPlaying; });
            RecycleAudioSource(source);
            audioSourcePool.Return(source);
        }

        /// <summary>
        /// Only volume and pitch are reset. Clip, position and other settings keep their last
        /// values.
        /// </summary>
        private void RecycleAudioSource(AudioSource source)
        {
            source.volume = 1;
            source.pitch = 1;
        }


        /// <summary>
        /// Stack of pushed snapshots, with the active one on top.
        /// </summary>
        Stack<AudioMixerSnapshot> mixerStack = new Stack<AudioMixerSnapshot>();
        public void ClearSnapshots()
        {
            mixerStack.Clear();
            defaultSnapshot.TransitionTo(0.5f);
        }

        public void LoadSnapshot(AudioMixerSnapshot snapshot)
        {
            // Replaces the whole stack with a single snapshot.
            ClearSnapshots();
            PushSnapshot(snapshot);
        }

        public void PushSnapshot(AudioMixerSnapshot snapshot)
        {
            snapshot.TransitionTo(0.5f);
            mixerStack.Push(snapshot);
        }

        public void PopSnapshot()
        {
            // Popping returns to the snapshot below. For example, push A then B, pop returns to A,
            // and a second pop falls back to default. Every transition takes half a second.
            mixerStack.Pop();

            if (mixerStack.Count > 0)
            {
                mixerStack.Peek().TransitionTo(0.5f);
            }
            else
            {
                defaultSnapshot.TransitionTo(0.5f);
            }
        }
    }
}

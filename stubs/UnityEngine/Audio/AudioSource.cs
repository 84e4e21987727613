// Stand-in for the engine's audio (AudioClip, AudioSource, AudioListener, the mixer's groups and
// snapshots): they hold what the game sets; no sound is made. A source plays from Play until Stop, or
// until its clip's length has passed when it doesn't loop.
namespace UnityEngine {
  public sealed class AudioClip : Object {
    [SerializeField]
    private float m_Length;

    /// <summary>In seconds.</summary>
    public float length => m_Length;
  }

  public sealed class AudioSource : Behaviour {
    [SerializeField]
    private AudioClip m_Clip;
    [SerializeField]
    private float m_Volume = 1;
    [SerializeField]
    private float m_Pitch = 1;
    [SerializeField]
    private float m_PanStereo;
    [SerializeField]
    private bool m_Loop;
    [SerializeField]
    private bool m_PlayOnAwake = true;
    [SerializeField]
    private Audio.AudioMixerGroup m_OutputAudioMixerGroup;

    private bool _playing;
    private float _startTime;

    public AudioClip clip { get => m_Clip; set => m_Clip = value; }
    public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
    public float pitch { get => m_Pitch; set => m_Pitch = value; }
    public float panStereo { get => m_PanStereo; set => m_PanStereo = value; }
    public bool loop { get => m_Loop; set => m_Loop = value; }
    public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
    public Audio.AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }

    /// <summary>The playback position in seconds.</summary>
    public float time {
      get => _playing ? Time.unscaledTime - _startTime : 0;
      set => _startTime = Time.unscaledTime - value;
    }

    public bool isPlaying => _playing && (loop || (clip != null && time < clip.length));

    public void Play() {
      _playing = true;
      _startTime = Time.unscaledTime;
    }

    public void Stop() {
      _playing = false;
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
  }

  public sealed class AudioListener : Behaviour {
    public static float volume { get; set; } = 1;
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object { }

  public class AudioMixerSnapshot : Object {
    public void TransitionTo(float timeToReach) { }
  }
}

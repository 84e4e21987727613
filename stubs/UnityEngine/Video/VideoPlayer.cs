// Stand-in for the engine's video playback (VideoPlayer, MovieTexture): no video is decoded, so a
// video has no frames: Play prepares it, raises started, and it has ended at once.
namespace UnityEngine.Video {
  public sealed class VideoPlayer : Behaviour {
    public delegate void EventHandler(VideoPlayer source);

    [SerializeField]
    private RenderTexture m_TargetTexture;

    public event EventHandler started;

    public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
    public long frame { get; set; }
    public bool isPrepared { get; private set; }
    public bool isPlaying => false;

    public void Play() {
      isPrepared = true;
      started?.Invoke(this);
    }

    public void Pause() { }

    public void Stop() {
      frame = 0;
    }
  }
}

namespace UnityEngine {
  public sealed class MovieTexture : Texture {
    public bool loop { get; set; }

    public void Play() { }

    public void Stop() { }
  }
}

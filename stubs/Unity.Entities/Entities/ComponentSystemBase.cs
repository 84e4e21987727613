// Stand-in for the Unity.Entities package's systems: the base of every system a World creates and
// updates once a frame.
namespace Unity.Entities {
  public abstract class ComponentSystemBase {
    public World World { get; internal set; }

    /// <summary>The world's update count when this system last updated (0: never).</summary>
    public int LastUpdateVersion { get; private set; }

    internal void Update() {
      LastUpdateVersion = ++World.Version;
      OnUpdate();
    }

    protected virtual void OnUpdate() { }
  }
}

// Stand-in for the Unity.Entities package's EndFrameBarrier: the system that closes each frame's
// system updates (the entity commands it would play back don't exist here).
namespace Unity.Entities {
  public class EndFrameBarrier : ComponentSystemBase { }
}

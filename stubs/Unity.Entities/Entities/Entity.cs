// Stand-in for the Unity.Entities package's Entity: an opaque handle the game only stores.
namespace Unity.Entities {
  public struct Entity { }
}

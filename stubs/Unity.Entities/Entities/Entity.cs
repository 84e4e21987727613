// Stand-in for the Unity.Entities package's Entity: a handle the game stores; Index tells handles apart.
namespace Unity.Entities {
  public struct Entity {
    public int Index;
  }
}

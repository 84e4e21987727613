// Stand-in for the Unity.Transforms package's TransformSystem: the base of the transform systems
// (there are no entity transforms to compute here).
using Unity.Entities;

namespace Unity.Transforms {
  public abstract class TransformSystem : ComponentSystemBase { }
}

// Stand-in for Behavior Designer's ExternalBehavior: an asset holding a tree of tasks, which the
// Behavior components that use it copy for themselves.
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
  public class ExternalBehavior : ScriptableObject
  {
    public Task rootTask;
  }
}

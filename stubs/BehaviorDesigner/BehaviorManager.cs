// Stand-in for Behavior Designer's BehaviorManager: runs the trees. Trees here are ticked by their
// owner's call to Tick, one pass per call.
namespace BehaviorDesigner.Runtime
{
  public class BehaviorManager
  {
    public static readonly BehaviorManager instance = new BehaviorManager();

    /// <summary>Runs the tree's running tasks once; the tree ends with the status of its root.</summary>
    public void Tick(Behavior behavior)
    {
      behavior.Tick();
    }
  }
}

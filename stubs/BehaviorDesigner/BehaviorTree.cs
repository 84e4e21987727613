// Stand-in for Behavior Designer's BehaviorTree component (a Behavior placed on a GameObject).
namespace BehaviorDesigner.Runtime
{
  public class BehaviorTree : Behavior
  {
  }
}

// Stand-in for Behavior Designer's TaskStatus: the state of a task or of a whole tree.
namespace BehaviorDesigner.Runtime.Tasks
{
  public enum TaskStatus
  {
    Inactive,
    Failure,
    Success,
    Running
  }
}

// Stand-in for Behavior Designer's parent tasks: Sequence and Selector run their children in
// order, carrying on with the same child on the next tick while it runs.
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks
{
  public abstract class ParentTask : Task
  {
    int current;

    public List<Task> Children { get; private set; } = new List<Task>();

    /// <summary>The status that ends the run early: Failure for a sequence, Success for a selector.</summary>
    protected abstract TaskStatus StopsOn { get; }

    public override void OnStart()
    {
      current = 0;
    }

    public override TaskStatus OnUpdate()
    {
      for (; current < Children.Count; current++)
      {
        var status = Children[current].Run();
        if (status == TaskStatus.Running || status == StopsOn)
          return status;
      }
      return StopsOn == TaskStatus.Failure ? TaskStatus.Success : TaskStatus.Failure;
    }

    internal override void Stop()
    {
      if (current < Children.Count) Children[current].Stop();
      base.Stop();
    }

    internal override Task Copy()
    {
      var copy = (ParentTask) base.Copy();
      copy.Children = new List<Task>();
      foreach (var child in Children)
        copy.Children.Add(child.Copy());
      return copy;
    }
  }

  /// <summary>Succeeds when every child succeeds; fails at the first child that fails.</summary>
  public class Sequence : ParentTask
  {
    protected override TaskStatus StopsOn => TaskStatus.Failure;
  }

  /// <summary>Succeeds at the first child that succeeds; fails when every child fails.</summary>
  public class Selector : ParentTask
  {
    protected override TaskStatus StopsOn => TaskStatus.Success;
  }
}

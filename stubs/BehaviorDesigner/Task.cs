// Stand-in for Behavior Designer's Task: a node of a behaviour tree. A task starts (OnStart),
// is updated once per tick while it runs (OnUpdate) and ends (OnEnd) once it succeeds or fails.
namespace BehaviorDesigner.Runtime.Tasks
{
  public abstract class Task
  {
    bool running;

    /// <summary>The behaviour whose tree holds this task.</summary>
    public Behavior Owner { get; internal set; }

    /// <summary>Once, when the behaviour builds its own copy of the tree.</summary>
    public virtual void OnAwake() { }

    public virtual void OnStart() { }

    public virtual TaskStatus OnUpdate()
    {
      return TaskStatus.Success;
    }

    public virtual void OnEnd() { }

    /// <summary>One tick: starts the task if it isn't running, updates it, ends it unless it still runs.</summary>
    internal TaskStatus Run()
    {
      if (!running)
      {
        running = true;
        OnStart();
      }
      var status = OnUpdate();
      if (status != TaskStatus.Running)
        Stop();
      return status;
    }

    /// <summary>Ends the task (and the children it runs) if it is running.</summary>
    internal virtual void Stop()
    {
      if (!running) return;
      running = false;
      OnEnd();
    }

    internal virtual Task Copy()
    {
      return (Task) MemberwiseClone();
    }
  }

  /// <summary>A leaf task that does something.</summary>
  public abstract class Action : Task { }

  /// <summary>A leaf task that checks something: Success when it holds, Failure when not.</summary>
  public abstract class Conditional : Task { }
}

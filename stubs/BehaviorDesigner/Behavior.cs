// Stand-in for Behavior Designer's Behavior component: runs a tree of tasks with its variables.
// The tree as built is held by an ExternalBehavior asset (shared by the copies of a prefab); each
// component makes its own copy on first use, with its own variables bound by name, so instances
// never share task state.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
  public abstract class Behavior : MonoBehaviour
  {
    public ExternalBehavior externalBehavior;

    [NonSerialized] Task root;
    [NonSerialized] Dictionary<string, SharedVariable> variables;

    public TaskStatus ExecutionStatus { get; set; }

    /// <summary>Starts the tree from its root; BehaviorManager.Tick then runs it.</summary>
    public void EnableBehavior()
    {
      Build();
      if (ExecutionStatus == TaskStatus.Running) return;
      ExecutionStatus = TaskStatus.Running;
    }

    /// <summary>Stops the tree, ending the tasks that still run; ExecutionStatus is left as it is.</summary>
    public void DisableBehavior()
    {
      root?.Stop();
    }

    public SharedVariable GetVariable(string name)
    {
      Build();
      variables.TryGetValue(name, out var variable);
      return variable;
    }

    /// <summary>Sets the named variable of the tree; a name the tree lacks gets a new variable.</summary>
    public void SetVariableValue(string name, object value)
    {
      var variable = GetVariable(name);
      if (variable == null)
        variables[name] = variable = new SharedVariable<object> { Name = name };
      variable.SetValue(value);
    }

    internal TaskStatus Tick()
    {
      Build();
      if (ExecutionStatus != TaskStatus.Running) return ExecutionStatus;
      var status = root != null ? root.Run() : TaskStatus.Success;
      if (status != TaskStatus.Running) ExecutionStatus = status;
      return status;
    }

    void Build()
    {
      if (variables != null) return;
      variables = new Dictionary<string, SharedVariable>();
      if (externalBehavior == null || externalBehavior.rootTask == null) return;
      root = externalBehavior.rootTask.Copy();
      var tasks = new List<Task>();
      Collect(root, tasks);
      foreach (var task in tasks)
      {
        task.Owner = this;
        Bind(task);
      }
      foreach (var task in tasks)
        task.OnAwake();
    }

    static void Collect(Task task, List<Task> tasks)
    {
      tasks.Add(task);
      if (task is ParentTask parent)
        foreach (var child in parent.Children)
          Collect(child, tasks);
    }

    /// <summary>Points each shared variable field of the task at this tree's variable of that name.</summary>
    void Bind(Task task)
    {
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      for (var type = task.GetType(); type != typeof(Task); type = type.BaseType)
      {
        foreach (var field in type.GetFields(flags))
        {
          if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract) continue;
          // A field left empty gets a variable of its own, as does an unnamed one.
          var variable = (SharedVariable) field.GetValue(task);
          if (variable == null || string.IsNullOrEmpty(variable.Name))
          {
            field.SetValue(task, variable?.Copy() ?? Activator.CreateInstance(field.FieldType));
            continue;
          }
          if (!variables.TryGetValue(variable.Name, out var shared))
            variables[variable.Name] = shared = variable.Copy();
          if (!field.FieldType.IsInstanceOfType(shared))
            throw new InvalidOperationException($"Variable '{variable.Name}' of {task.GetType().Name} is a {field.FieldType.Name}, the tree's is a {shared.GetType().Name}.");
          field.SetValue(task, shared);
        }
      }
    }
  }
}

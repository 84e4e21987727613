// Stand-in for Behavior Designer's task attributes (the editor's category and display name of a task).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
  [AttributeUsage(AttributeTargets.Class)]
  public class TaskCategoryAttribute : Attribute
  {
    public readonly string category;

    public TaskCategoryAttribute(string category)
    {
      this.category = category;
    }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class TaskNameAttribute : Attribute
  {
    public readonly string name;

    public TaskNameAttribute(string name)
    {
      this.name = name;
    }
  }
}

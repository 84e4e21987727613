// Stand-in for Behavior Designer's shared variables: values that the tasks of a tree read and
// write by name. A named variable is shared by every task of a tree that names it; an unnamed one
// belongs to its task.
namespace BehaviorDesigner.Runtime
{
  public abstract class SharedVariable
  {
    public string Name { get; set; }

    public abstract object GetValue();

    public abstract void SetValue(object value);

    internal SharedVariable Copy()
    {
      return (SharedVariable) MemberwiseClone();
    }
  }

  public class SharedVariable<T> : SharedVariable
  {
    public T Value { get; set; }

    public override object GetValue()
    {
      return Value;
    }

    public override void SetValue(object value)
    {
      Value = (T) value;
    }
  }
}

// The host's part of the engine's deserializer: a scene or asset file may set private serialized fields too.
// (The empty values of the fields that the file leaves empty are the engine stand-in's part: AddComponent,
// CreateInstance and Instantiate give them.)
using System;
using System.Reflection;

namespace Host {
  public static class SerializedData {
    private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Sets a serialized field by name, as the scene or asset file would (private ones included).</summary>
    public static void Set(object target, string field, object value) {
      for (Type t = target.GetType(); t != null; t = t.BaseType) {
        FieldInfo f = t.GetField(field, Fields);
        if (f == null) continue;
        f.SetValue(target, value);
        return;
      }
      throw new MissingFieldException(target.GetType().Name, field);
    }
  }
}

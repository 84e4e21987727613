// The host's part of the engine's deserializer: what an object loaded from a scene or asset file holds. Serialized
// fields (public, or [SerializeField]) that the file leaves empty get an empty value as the engine gives them
// (arrays, lists, strings, [Serializable] classes), and a scene file may set private serialized fields too.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class SerializedData {
    private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private const int MaxDepth = 7;

    /// <summary>Gives target's empty serialized fields the empty values that a loaded object has.</summary>
    public static T Fill<T>(T target) {
      FillFields(target, 0);
      return target;
    }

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

    private static void FillFields(object target, int depth) {
      for (Type t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) {
        foreach (FieldInfo f in t.GetFields(Fields)) {
          if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
          if (f.GetValue(target) != null) continue;
          object value = Empty(f.FieldType, depth);
          if (value != null) f.SetValue(target, value);
        }
      }
    }

    private static object Empty(Type type, int depth) {
      if (type == typeof(string)) return "";
      if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
      if (depth >= MaxDepth || !type.IsClass || type.IsAbstract || !type.IsSerializable || typeof(Object).IsAssignableFrom(type)) return null;
      if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)) return null;
      if (type.GetConstructor(Type.EmptyTypes) == null) return null;
      object value = Activator.CreateInstance(type);
      FillFields(value, depth + 1);
      return value;
    }
  }
}

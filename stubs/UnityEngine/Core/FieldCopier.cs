// Part of the engine stand-in: what Instantiate copies. A field is copied when it is an instance field that is
// public or marked [SerializeField], not readonly or [NonSerialized], and of a serializable type (primitives,
// enums, strings, engine objects (by reference, remapped to the clones inside the copied tree), engine structs,
// [Serializable] classes and structs (copied by value), and one-level arrays and List<T> of those). Around each copy,
// ISerializationCallbackReceiver.OnBeforeSerialize runs on the original and OnAfterDeserialize on the copy.
// A new object (AddComponent, CreateInstance) and a copy get for each null serialized field its empty value, as the
// engine's deserializer gives it: "" for a string, an empty array or list, a new instance of a [Serializable] class
// (its own fields filled the same way, to the depth limit that stops cycles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine {
  internal static class FieldCopier {
    private const int MaxDepth = 10;
    private const BindingFlags InstanceFields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

    /// <summary>New instance of type through its parameterless constructor (field initializers run), else uninitialized.</summary>
    internal static object New(Type type) {
      ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      if (ctor != null) return ctor.Invoke(null);
      object o = FormatterServices.GetUninitializedObject(type);
      (o as Object)?.Register();
      return o;
    }

    /// <summary>Gives target's null serialized fields (and those inside its serializable structs) their empty values.</summary>
    internal static object FillEmpty(object target, int depth) {
      foreach (FieldInfo f in SerializedFields(target.GetType())) {
        object value = f.GetValue(target);
        if (value == null) value = CopyValue(null, f.FieldType, null, depth);
        else if (depth < MaxDepth && IsGameStruct(f.FieldType)) value = FillEmpty(value, depth + 1);
        else continue;
        if (value != null) f.SetValue(target, value);
      }
      return target;
    }

    private static bool IsGameStruct(Type t) =>
      t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(Object).Assembly && IsSerializable(t, false);

    internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
      var pairs = new List<KeyValuePair<Object, Object>>();
      GameObject root = CloneNode(source, null, map, pairs);
      foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map, 0);
      return root;
    }

    private static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Object, Object>> pairs) {
      var go = new GameObject(source.name, source.transform is RectTransform, parent == null ? false : source.m_ActiveSelf);
      go.layer = source.layer;
      go.tag = source.tag;
      go.hideFlags = source.hideFlags;
      map[source] = go;
      Transform st = source.transform, t = go.transform;
      map[st] = t;
      pairs.Add(new KeyValuePair<Object, Object>(st, t));
      if (parent != null) t.SetParentNoNotify(parent);
      foreach (Component c in source.m_Components.ToArray()) {
        if (c is Transform || c.m_Destroyed) continue;
        var copy = (Component)New(c.GetType());
        if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
        go.AttachComponent(copy);
        map[c] = copy;
        pairs.Add(new KeyValuePair<Object, Object>(c, copy));
      }
      foreach (Transform child in st.m_Children.ToArray()) CloneNode(child.gameObject, t, map, pairs);
      return go;
    }

    /// <summary>Instantiate of an object that isn't a GameObject or Component.</summary>
    internal static Object CloneObject(Object original) {
      Object copy;
      if (original is ScriptableObject) {
        copy = (Object)New(original.GetType());
        var map = new Dictionary<Object, Object>(Object.ReferenceComparer.Instance) { [original] = copy };
        CopyFields(original, copy, map, 0);
      } else {
        copy = original.CloneNative();
      }
      copy.name = original.name + "(Clone)";
      copy.hideFlags = original.hideFlags;
      (copy as ScriptableObject)?.Created();
      return copy;
    }

    internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth) {
      (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
      foreach (FieldInfo f in SerializedFields(source.GetType()))
        f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
      (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
    }

    private static List<FieldInfo> SerializedFields(Type type) {
      lock (s_Fields) {
        if (s_Fields.TryGetValue(type, out var list)) return list;
        list = new List<FieldInfo>();
        for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) {
          foreach (FieldInfo f in t.GetFields(InstanceFields)) {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
            if (IsSerializable(f.FieldType, true)) list.Add(f);
          }
        }
        s_Fields[type] = list;
        return list;
      }
    }

    private static bool IsEngineBase(Type t) =>
      t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
      t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

    private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    private static bool IsSerializable(Type t, bool allowCollection) {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
      if (typeof(Object).IsAssignableFrom(t)) return true;
      if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
      if (IsList(t)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
      if (t.IsGenericParameter || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
      if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
      if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
      return t.IsSerializable;
    }

    private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth) {
      if (value == null) {
        if (declared == typeof(string)) return "";
        if (depth >= MaxDepth) return null;
        if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
        if (IsList(declared)) return New(declared);
        if (!declared.IsValueType && !typeof(Object).IsAssignableFrom(declared) && IsSerializable(declared, false)) return FillEmpty(New(declared), depth + 1);
        return null;
      }
      if (value is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
      Type t = value.GetType();
      if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return value;
      if (depth >= MaxDepth) return null;
      if (t.IsArray) {
        var array = (Array)value;
        Type element = t.GetElementType();
        Array copy = Array.CreateInstance(element, array.Length);
        for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
        return copy;
      }
      if (IsList(t)) {
        Type element = t.GetGenericArguments()[0];
        var copy = (IList)New(t);
        foreach (object item in (IList)value) copy.Add(CopyValue(item, element, map, depth + 1));
        return copy;
      }
      if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
      if (!IsSerializable(t, false)) return value;
      object result = t.IsValueType ? Activator.CreateInstance(t) : New(t);
      CopyFields(value, result, map, depth + 1);
      return result;
    }
  }
}

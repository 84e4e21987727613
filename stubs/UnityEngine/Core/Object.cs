// Stand-in for the engine's UnityEngine.Object: base of everything the engine owns. Instance ids, names,
// "null once destroyed" comparisons, Instantiate (clones a GameObject tree with its components, or any other
// object, copying serialized fields), Destroy at the end of the frame, DestroyImmediate, FindObjectsOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  [Flags]
  public enum HideFlags {
    None = 0,
    HideInHierarchy = 1,
    HideInInspector = 2,
    DontSaveInEditor = 4,
    NotEditable = 8,
    DontSaveInBuild = 16,
    DontUnloadUnusedAsset = 32,
    DontSave = 52,
    HideAndDontSave = 61
  }

  public class Object {
    private static int s_NextInstanceId;
    private static readonly List<Object> s_Objects = new List<Object>();
    private static int s_DestroyedInList;
    private static Object[] s_Live;

    private int m_InstanceID;
    private string m_Name = "";
    internal bool m_Destroyed;
    internal bool m_IsAsset;

    public Object() {
      Register();
    }

    /// <summary>Gives the object its instance id and makes it one of the live objects.</summary>
    internal void Register() {
      m_InstanceID = ++s_NextInstanceId;
      m_Destroyed = false;
      m_IsAsset = false;
      lock (s_Objects) {
        s_Objects.Add(this);
        s_Live = null;
      }
    }

    /// <summary>Copy of an engine-side object (all its state) as a new live object.</summary>
    internal Object CloneNative() {
      var copy = (Object)MemberwiseClone();
      copy.Register();
      return copy;
    }

    public virtual string name {
      get => m_Name;
      set => m_Name = value ?? "";
    }

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => m_InstanceID;

    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override int GetHashCode() => m_InstanceID;

    public override bool Equals(object other) {
      if (other is Object o) return this == o;
      return other == null && this == null;
    }

    private static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

    public static bool operator ==(Object x, Object y) {
      bool xNull = IsNull(x), yNull = IsNull(y);
      if (xNull || yNull) return xNull && yNull;
      return ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => !IsNull(exists);

    // ---- registry ----

    /// <summary>
    /// Live objects in creation order: a copy taken under the list's lock, kept until an object is created or destroyed,
    /// which the game's worker threads (the path finder, the placement search) read while the main thread changes the list.
    /// </summary>
    internal static Object[] LiveObjects() {
      lock (s_Objects) {
        if (s_DestroyedInList > 0) {
          s_Objects.RemoveAll(o => o.m_Destroyed);
          s_DestroyedInList = 0;
          s_Live = null;
        }
        return s_Live ?? (s_Live = s_Objects.ToArray());
      }
    }

    internal void MarkDestroyed() {
      if (m_Destroyed) return;
      m_Destroyed = true;
      lock (s_Objects) s_DestroyedInList++;
    }

    // ---- find ----

    internal static bool IsFindable(Object o) {
      if (o.m_Destroyed) return false;
      if (o is GameObject go) return go.activeInHierarchy;
      if (o is Component c) return c.m_GameObject != null && c.m_GameObject.activeInHierarchy;
      return true;
    }

    public static Object FindObjectOfType(Type type) => LiveObjects().FirstOrDefault(o => type.IsInstanceOfType(o) && IsFindable(o));
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static Object[] FindObjectsOfType(Type type) => LiveObjects().Where(o => type.IsInstanceOfType(o) && IsFindable(o)).ToArray();
    public static T[] FindObjectsOfType<T>() where T : Object => LiveObjects().Where(o => o is T && IsFindable(o)).Cast<T>().ToArray();
    public static Object[] FindObjectsOfTypeAll(Type type) => Resources.FindObjectsOfTypeAll(type);

    // ---- destroy ----

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    /// <summary>Destroys obj at the end of the frame in which t seconds (scaled) have passed.</summary>
    public static void Destroy(Object obj, float t) {
      if (IsNull(obj)) return;
      Engine.ScheduleDestroy(obj, t);
    }

    public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
      if (IsNull(obj)) return;
      obj.DestroyNow();
    }

    /// <summary>Runs the object's end of life (OnDisable/OnDestroy where it has them) and makes it compare equal to null.</summary>
    internal virtual void DestroyNow() {
      MarkDestroyed();
    }

    public static void DontDestroyOnLoad(Object target) {
      if (IsNull(target)) return;
      GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
      if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
    }

    // ---- instantiate ----

    public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
    public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
    public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

    private static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) {
      if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
      GameObject sourceGo = original as GameObject ?? (original as Component)?.m_GameObject;
      if (sourceGo == null) return FieldCopier.CloneObject(original);

      var map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
      GameObject root = FieldCopier.CloneTree(sourceGo, map);
      root.name = sourceGo.name + "(Clone)";
      Transform t = root.transform, src = sourceGo.transform;
      if (parent != null) {
        if (worldSpace) {
          t.SetParentNoNotify(parent);
          t.position = position ?? src.position;
          t.rotation = rotation ?? src.rotation;
        } else {
          t.SetParentNoNotify(parent);
        }
      } else if (position.HasValue) {
        t.localPosition = position.Value;
        t.localRotation = rotation.Value;
      }
      root.m_ActiveSelf = sourceGo.m_ActiveSelf;
      if (root.activeInHierarchy) root.PropagateActivation(true);
      return map[original];
    }

    internal sealed class ReferenceComparer : IEqualityComparer<Object> {
      public static readonly ReferenceComparer Instance = new ReferenceComparer();
      public bool Equals(Object x, Object y) => ReferenceEquals(x, y);
      public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }
  }
}

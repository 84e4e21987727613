// Stand-in for the engine's UnityEngine.GameObject: a named node that holds a Transform and components,
// with active state (activeSelf / activeInHierarchy) that drives the components' lifecycle. AddComponent first adds
// what the type's [RequireComponent] asks for, and gives the new component's serialized fields their empty values before
// its Awake; CreatePrimitive gives the shape's mesh, renderer and collider.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public enum SendMessageOptions {
    RequireReceiver = 0,
    DontRequireReceiver = 1
  }

  public enum PrimitiveType {
    Sphere = 0,
    Capsule = 1,
    Cylinder = 2,
    Cube = 3,
    Plane = 4,
    Quad = 5
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> m_Components = new List<Component>();
    private Transform m_Transform;
    internal bool m_ActiveSelf = true;
    internal bool m_DontDestroyOnLoad;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) : this(name, false, true) { }

    public GameObject(string name, params Type[] components) : this(name, components != null && components.Contains(typeof(RectTransform)), true) {
      foreach (Type type in components) AddComponent(type);
    }

    internal GameObject(string name, bool rectTransform, bool active) {
      this.name = name;
      m_ActiveSelf = active;
      m_Transform = rectTransform ? new RectTransform() : new Transform();
      m_Transform.m_GameObject = this;
      m_Components.Add(m_Transform);
      Scenes.AddRoot(this);
    }

    public Transform transform => m_Transform;
    public GameObject gameObject => this;
    /// <summary>
    /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
    /// error for any other value.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here, while Unity reports an error when the tag is not
    /// defined in the project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public Scene scene => Scenes.SceneOf(this);
    /// <summary>
    /// A tag that is not defined gives false here, while Unity reports an error for a tag that is
    /// not defined in the project.
    /// </summary>
    public bool CompareTag(string tag) => this.tag == tag;

    public bool activeSelf => m_ActiveSelf;

    public bool activeInHierarchy {
      get {
        for (GameObject go = this; go != null; go = go.m_Transform.m_Parent?.m_GameObject) {
          if (!go.m_ActiveSelf || go.m_IsAsset || go.m_Destroyed) return false;
        }
        return true;
      }
    }

    public void SetActive(bool value) {
      if (m_Destroyed || value == m_ActiveSelf) return;
      bool was = activeInHierarchy;
      m_ActiveSelf = value;
      if (activeInHierarchy != was) PropagateActivation(!was);
    }

    /// <summary>This object's activeInHierarchy changed: runs Awake/OnEnable (active) or OnDisable (inactive) on it and on the
    /// children whose own activeSelf lets the change through.</summary>
    internal void PropagateActivation(bool active) {
      if (m_Destroyed) return;
      foreach (Component c in m_Components.ToArray()) {
        if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
        if (active) Lifecycle.Activate(mb);
        else Lifecycle.Deactivate(mb, true);
      }
      foreach (Transform child in m_Transform.m_Children.ToArray())
        if (child.m_GameObject.m_ActiveSelf) child.m_GameObject.PropagateActivation(active);
    }

    /// <summary>Replaces the Transform with a RectTransform, keeping hierarchy and local placement.</summary>
    private void UseRectTransform() {
      var rect = new RectTransform();
      rect.CopyFrom(m_Transform);
      rect.m_GameObject = this;
      m_Components[m_Components.IndexOf(m_Transform)] = rect;
      m_Transform.MarkDestroyed();
      m_Transform = rect;
    }

    /// <summary>An object with a mesh of the shape (its name and bounds only), a MeshRenderer and the collider of its kind:
    /// a box for a cube, the mesh for a plane or quad; spheres, capsules and cylinders get none (no round colliders here).</summary>
    public static GameObject CreatePrimitive(PrimitiveType type) {
      var go = new GameObject(type.ToString());
      Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) :
        type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
      var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
      go.AddComponent<MeshFilter>().sharedMesh = mesh;
      go.AddComponent<MeshRenderer>();
      // Unity instead gives a sphere a SphereCollider and a capsule or cylinder a CapsuleCollider,
      // and fills each mesh with the shape's vertices and triangles.
      if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
      else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad) go.AddComponent<MeshCollider>().sharedMesh = mesh;
      return go;
    }

    public static GameObject Find(string name) {
      if (string.IsNullOrEmpty(name)) return null;
      if (name.Contains("/")) {
        string path = name.TrimStart('/');
        int slash = path.IndexOf('/');
        string first = slash < 0 ? path : path.Substring(0, slash);
        foreach (GameObject root in Scenes.Roots()) {
          if (root.name != first || !root.activeInHierarchy) continue;
          Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
          if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        return null;
      }
      return LiveObjects().OfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
    }

    // ---- components ----

    internal void AttachComponent(Component c) {
      c.m_GameObject = this;
      m_Components.Add(c);
      if (c is MonoBehaviour mb) Lifecycle.Track(mb);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType) {
      if (componentType == typeof(Transform)) return m_Transform;
      if (componentType == typeof(RectTransform)) {
        if (!(m_Transform is RectTransform)) UseRectTransform();
        return m_Transform;
      }
      if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType)) {
        Debug.LogError("AddComponent: '" + componentType.Name + "' can't be added to a GameObject.");
        return null;
      }
      foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
        foreach (Type required in require.requiredComponents)
          if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
      var c = (Component)FieldCopier.FillEmpty(FieldCopier.New(componentType), 0);
      AttachComponent(c);
      if (c is MonoBehaviour mb && activeInHierarchy) Lifecycle.Activate(mb);
      return c;
    }

    internal void RemoveComponent(Component c) => m_Components.Remove(c);

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

    public Component GetComponent(Type type) {
      foreach (Component c in m_Components)
        if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
      return null;
    }

    public Component GetComponent(string type) =>
      m_Components.FirstOrDefault(c => !c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type));

    public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
    public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

    public void GetComponents<T>(List<T> results) {
      results.Clear();
      results.AddRange(GetComponents<T>());
    }

    public void GetComponents(Type type, List<Component> results) {
      results.Clear();
      results.AddRange(GetComponents(type));
    }

    /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
    internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive) {
      if (!includeInactive && !activeInHierarchy) yield break;
      yield return this;
      foreach (Transform child in m_Transform.m_Children.ToArray())
        foreach (GameObject go in child.m_GameObject.SelfAndDescendants(includeInactive)) yield return go;
    }

    internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive) {
      for (GameObject go = this; go != null; go = go.m_Transform.m_Parent?.m_GameObject)
        if (includeInactive || go.activeInHierarchy) yield return go;
    }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
    public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
    public Component GetComponentInChildren(Type type, bool includeInactive) =>
      SelfAndDescendants(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
    public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
      results.Clear();
      results.AddRange(GetComponentsInChildren<T>(includeInactive));
    }

    public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive) =>
      SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();

    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
    public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
    public Component GetComponentInParent(Type type, bool includeInactive) =>
      SelfAndAncestors(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

    public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
    public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

    public void GetComponentsInParent<T>(bool includeInactive, List<T> results) {
      results.Clear();
      results.AddRange(GetComponentsInParent<T>(includeInactive));
    }

    // ---- messages ----

    public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

    /// <summary>Calls methodName (with no argument, or with value) on every MonoBehaviour of this object.</summary>
    public void SendMessage(string methodName, object value, SendMessageOptions options) {
      bool received = false;
      foreach (Component c in m_Components.ToArray()) {
        if (c is MonoBehaviour mb && !mb.m_Destroyed) received |= Lifecycle.SendMessage(mb, methodName, value);
      }
      if (!received && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }

    // ---- destroy ----

    internal override void DestroyNow() {
      if (m_Destroyed) return;
      if (activeInHierarchy) PropagateActivation(false);
      DestroyTree();
      m_Transform.SetParentNoNotify(null);
      Scenes.RemoveRoot(this);
    }

    private void DestroyTree() {
      foreach (Component c in m_Components.ToArray()) {
        if (c is MonoBehaviour mb && !mb.m_Destroyed) Lifecycle.End(mb);
      }
      foreach (Transform child in m_Transform.m_Children.ToArray()) child.m_GameObject.DestroyTree();
      foreach (Component c in m_Components) c.MarkDestroyed();
      MarkDestroyed();
    }
  }
}

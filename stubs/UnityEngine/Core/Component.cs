// Stand-in for the engine's UnityEngine.Component and Behaviour: parts attached to a GameObject;
// a Behaviour can be enabled and disabled.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public class Component : Object {
    internal GameObject m_GameObject;

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject?.transform;

    public override string name {
      get => m_GameObject != null ? m_GameObject.name : base.name;
      set {
        if (m_GameObject != null) m_GameObject.name = value;
        else base.name = value;
      }
    }

    public string tag {
      get => m_GameObject.tag;
      set => m_GameObject.tag = value;
    }

    public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

    /// <summary>
    /// Unity's Component also offers TryGetComponent, SendMessageUpwards and BroadcastMessage,
    /// which this stub does not forward.
    /// </summary>
    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
    public Component GetComponent(string type) => m_GameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
    public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
    public void GetComponents(Type type, List<Component> results) => m_GameObject.GetComponents(type, results);
    public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type type) => m_GameObject.GetComponentInChildren(type);
    public Component GetComponentInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentInChildren(type, includeInactive);
    public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
    public Component[] GetComponentsInChildren(Type type) => m_GameObject.GetComponentsInChildren(type);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentsInChildren(type, includeInactive);
    public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
    public Component GetComponentInParent(Type type) => m_GameObject.GetComponentInParent(type);
    public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
    public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);

    public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
    public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

    internal override void DestroyNow() {
      if (m_Destroyed) return;
      if (this is Transform) {
        Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
        return;
      }
      if (this is MonoBehaviour mb) Lifecycle.End(mb);
      m_GameObject?.RemoveComponent(this);
      MarkDestroyed();
    }
  }

  public class Behaviour : Component {
    internal bool m_Enabled = true;

    public bool enabled {
      get => m_Enabled;
      set {
        if (m_Enabled == value) return;
        m_Enabled = value;
        if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy) {
          if (value) Lifecycle.Activate(mb);
          else Lifecycle.Deactivate(mb, false);
        }
      }
    }

    public bool isActiveAndEnabled =>
      this is MonoBehaviour mb ? mb.m_EnabledState : m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
  }
}

// Stand-in for the engine's UnityEvent: a list of listeners that Invoke calls in the order they were
// added. Persistent (inspector-wired) listeners, a method of an engine object that the scene or prefab names, are wired
// by a host with UnityEventTools.AddPersistentListener (events of none or one argument; a void listener takes none of the event's arguments); Instantiate copies them with the event,
// their target remapped to the copy, and Invoke calls them before the runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  public delegate void UnityAction<T0>(T0 arg0);

  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

  public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

  [Serializable]
  public abstract class UnityEventBase {
    /// <summary>Runtime listeners aren't serialized, so a copied event starts without them.</summary>
    [NonSerialized]
    private List<Delegate> _listeners;

    [Serializable]
    private class PersistentCall {
      public Object target;
      public string methodName;
      public bool isVoid;
    }

    [SerializeField]
    private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

    public int GetPersistentEventCount() {
      return m_PersistentCalls.Count;
    }

    internal void AddPersistentCall(Delegate call, bool isVoid = false) {
      if (!(call.Target is Object target)) throw new ArgumentException("A persistent listener is a method of an engine object.");
      m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, isVoid = isVoid });
    }

    /// <summary>
    /// Calls each persistent listener whose target still stands, by its method's name and the arguments (none for a
    /// void listener).
    /// </summary>
    protected void InvokePersistent(params object[] args) {
      foreach (PersistentCall call in m_PersistentCalls.ToArray()) {
        if (!call.target) continue;
        object[] callArgs = call.isVoid ? new object[0] : args;
        foreach (var method in call.target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) {
          if (method.Name == call.methodName && method.GetParameters().Length == callArgs.Length) {
            method.Invoke(call.target, callArgs);
            break;
          }
        }
      }
    }

    public void RemoveAllListeners() {
      _listeners?.Clear();
    }

    protected void AddDelegate(Delegate listener) {
      (_listeners ??= new List<Delegate>()).Add(listener);
    }

    protected void RemoveDelegate(Delegate listener) {
      _listeners?.Remove(listener);
    }

    /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
    protected Delegate[] Delegates() {
      return _listeners?.ToArray() ?? new Delegate[0];
    }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => AddDelegate(call);

    public void RemoveListener(UnityAction call) => RemoveDelegate(call);

    public void Invoke() {
      InvokePersistent();
      foreach (Delegate listener in Delegates()) {
        ((UnityAction)listener)();
      }
    }
  }

  [Serializable]
  public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => AddDelegate(call);

    public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

    public void Invoke(T0 arg0) {
      InvokePersistent(arg0);
      foreach (Delegate listener in Delegates()) {
        ((UnityAction<T0>)listener)(arg0);
      }
    }
  }

  [Serializable]
  public class UnityEvent<T0, T1> : UnityEventBase {
    public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

    public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

    public void Invoke(T0 arg0, T1 arg1) {
      foreach (Delegate listener in Delegates()) {
        ((UnityAction<T0, T1>)listener)(arg0, arg1);
      }
    }
  }

  [Serializable]
  public class UnityEvent<T0, T1, T2> : UnityEventBase {
    public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);

    public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

    public void Invoke(T0 arg0, T1 arg1, T2 arg2) {
      foreach (Delegate listener in Delegates()) {
        ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
      }
    }
  }
}

namespace UnityEditor.Events {
  /// <summary>What the engine's editor wires into a scene or prefab: a persistent listener.</summary>
  public static class UnityEventTools {
    public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
      unityEvent.AddPersistentCall(call);

    public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) =>
      unityEvent.AddPersistentCall(call);

    /// <summary>A listener that takes none of the event's arguments.</summary>
    public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) =>
      unityEvent.AddPersistentCall(call, true);
  }
}

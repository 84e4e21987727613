// Stand-in for the engine's UnityEvent: a list of listeners that Invoke calls in the order they were
// added. Persistent (inspector-wired) listeners don't exist here; hosts add listeners in code.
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

    public int GetPersistentEventCount() {
      return 0;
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

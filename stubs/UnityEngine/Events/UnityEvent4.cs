// Stand-in for the engine's four-argument UnityEvent and UnityAction (a Stat's onStatChanged),
// built like the others in UnityEvent.cs.
using System;

namespace UnityEngine.Events {
  public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

  [Serializable]
  public class UnityEvent<T0, T1, T2, T3> : UnityEventBase {
    public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);

    public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

    public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) {
      foreach (Delegate listener in Delegates()) {
        ((UnityAction<T0, T1, T2, T3>)listener)(arg0, arg1, arg2, arg3);
      }
    }
  }
}

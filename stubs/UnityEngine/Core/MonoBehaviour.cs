// Stand-in for the engine's UnityEngine.MonoBehaviour: the game's scripts. Their message methods (Awake, OnEnable,
// Start, FixedUpdate, Update, LateUpdate, OnPostRender, OnDisable, OnDestroy, OnApplicationQuit), public or private, own or
// inherited, are found by reflection and called by the player loop (Engine) in the engine's order; coroutines and
// Invoke run on the simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class MonoBehaviour : Behaviour {
    internal bool m_Awoken;
    internal bool m_EnabledState;
    internal bool m_Started;
    internal bool m_StartQueued;
    internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
    internal Action m_Update, m_LateUpdate, m_FixedUpdate, m_PostRender;

    public static void print(object message) => Debug.Log(message);

    // ---- coroutines ----

    public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

    public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

    public Coroutine StartCoroutine(string methodName, object value) {
      MethodInfo method = Lifecycle.FindMethod(GetType(), methodName, value, typeof(IEnumerator));
      if (method == null) {
        Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
        return null;
      }
      var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
      return StartCoroutine(routine, methodName);
    }

    private Coroutine StartCoroutine(IEnumerator routine, string methodName) {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed) {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
      }
      var coroutine = new Coroutine(this, routine, methodName);
      m_Coroutines.Add(coroutine);
      Engine.AddCoroutine(coroutine);
      coroutine.Resume();
      return coroutine;
    }

    public void StopCoroutine(Coroutine routine) {
      if (routine != null && routine.m_Owner == this) routine.Stop();
    }

    public void StopCoroutine(IEnumerator routine) {
      foreach (Coroutine c in m_Coroutines.ToArray())
        if (c.m_Routine == routine) c.Stop();
    }

    public void StopCoroutine(string methodName) {
      foreach (Coroutine c in m_Coroutines.ToArray())
        if (c.m_MethodName == methodName) c.Stop();
    }

    public void StopAllCoroutines() {
      foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
    }

    // ---- invoke ----

    public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);

    public void InvokeRepeating(string methodName, float time, float repeatRate) {
      // This stub throws only for a repeat rate of zero or below, unlike Unity, which also throws
      // for any rate up to 0.00001, so a rate such as 0.000005 is accepted here but rejected by
      // the engine.
      if (repeatRate <= 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
      Engine.AddInvoke(this, methodName, time, repeatRate);
    }

    public void CancelInvoke() => Engine.CancelInvoke(this, null);
    public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    public bool IsInvoking() => Engine.IsInvoking(this, null);
    public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
  }

  public class UnityException : Exception {
    public UnityException() { }
    public UnityException(string message) : base(message) { }
    public UnityException(string message, Exception innerException) : base(message, innerException) { }
  }

  /// <summary>Engine-side lifecycle of MonoBehaviours: message lookup and the order of Awake/OnEnable/Start/OnDisable/OnDestroy.</summary>
  internal static class Lifecycle {
    private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
    internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
    private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
    private static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
    private static int s_DeferDepth;

    /// <summary>The most derived parameterless method called name, declared below MonoBehaviour.</summary>
    internal static MethodInfo FindMessage(Type type, string name) {
      string key = type.AssemblyQualifiedName + ":" + name;
      lock (s_Messages) {
        if (s_Messages.TryGetValue(key, out MethodInfo found)) return found;
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
          found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
          if (found != null) break;
        }
        s_Messages[key] = found;
        return found;
      }
    }

    /// <summary>A method called name that takes no argument or one that value fits (value's one preferred), returning returnType if given.</summary>
    internal static MethodInfo FindMethod(Type type, string name, object value, Type returnType) {
      MethodInfo none = null;
      for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType) {
        foreach (MethodInfo m in t.GetMethods(Declared)) {
          if (m.Name != name || m.IsGenericMethodDefinition) continue;
          if (returnType != null && !returnType.IsAssignableFrom(m.ReturnType)) continue;
          ParameterInfo[] ps = m.GetParameters();
          if (ps.Length == 0) {
            none = none ?? m;
          } else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) {
            return m;
          }
        }
      }
      return none;
    }

    internal static void Track(MonoBehaviour mb) {
      Type type = mb.GetType();
      mb.m_Update = Bind(mb, FindMessage(type, "Update"));
      mb.m_LateUpdate = Bind(mb, FindMessage(type, "LateUpdate"));
      mb.m_FixedUpdate = Bind(mb, FindMessage(type, "FixedUpdate"));
      mb.m_PostRender = Bind(mb, FindMessage(type, "OnPostRender"));
      s_Behaviours.Add(mb);
    }

    private static Action Bind(MonoBehaviour mb, MethodInfo method) =>
      method == null ? null : method.ReturnType == typeof(void) ? (Action)Delegate.CreateDelegate(typeof(Action), mb, method) : () => method.Invoke(mb, null);

    internal static void Call(Object target, string message) {
      MethodInfo method = FindMessage(target.GetType(), message);
      if (method == null) return;
      try {
        object result = method.Invoke(target, null);
        if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException ?? e, target);
      } catch (Exception e) {
        Debug.LogException(e, target);
      }
    }

    internal static void Run(Action action, Object context) {
      try {
        action();
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException ?? e, context);
      } catch (Exception e) {
        Debug.LogException(e, context);
      }
    }

    internal static bool SendMessage(MonoBehaviour mb, string methodName, object value) {
      MethodInfo method = FindMethod(mb.GetType(), methodName, value, null);
      if (method == null) return false;
      Run(() => method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { value }), mb);
      return true;
    }

    /// <summary>The behaviour's object is active: Awake once, then OnEnable if enabled, then Start before its first Update.</summary>
    internal static void Activate(MonoBehaviour mb) {
      if (s_DeferDepth > 0) {
        if (!s_Deferred.Contains(mb)) s_Deferred.Add(mb);
        return;
      }
      if (!mb.m_Awoken) {
        mb.m_Awoken = true;
        Call(mb, "Awake");
        if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
      }
      if (mb.m_Enabled && !mb.m_EnabledState) {
        mb.m_EnabledState = true;
        Call(mb, "OnEnable");
        if (!mb.m_Started && !mb.m_StartQueued && mb.m_EnabledState) {
          mb.m_StartQueued = true;
          s_PendingStart.Add(mb);
        }
      }
    }

    internal static void Deactivate(MonoBehaviour mb, bool objectInactive) {
      if (mb.m_EnabledState) {
        mb.m_EnabledState = false;
        Call(mb, "OnDisable");
      }
      if (objectInactive) mb.StopAllCoroutines();
    }

    internal static void End(MonoBehaviour mb) {
      Deactivate(mb, true);
      Engine.CancelInvoke(mb, null);
      if (mb.m_Awoken) {
        mb.m_Awoken = false;
        Call(mb, "OnDestroy");
      }
    }

    /// <summary>While deferred (a scene being built), Awake/OnEnable wait until every object of the scene exists.</summary>
    internal static void BeginDefer() => s_DeferDepth++;

    internal static void EndDefer() {
      if (--s_DeferDepth > 0) return;
      while (s_Deferred.Count > 0) {
        MonoBehaviour[] batch = s_Deferred.ToArray();
        s_Deferred.Clear();
        foreach (MonoBehaviour mb in batch)
          if (!mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) Activate(mb);
      }
    }

    internal static void RunStarts() {
      while (s_PendingStart.Count > 0) {
        MonoBehaviour[] batch = s_PendingStart.ToArray();
        s_PendingStart.Clear();
        foreach (MonoBehaviour mb in batch) {
          mb.m_StartQueued = false;
          if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState) continue;
          mb.m_Started = true;
          Call(mb, "Start");
        }
      }
    }

    /// <summary>Calls one of Update/LateUpdate/FixedUpdate on every started, enabled and active behaviour.</summary>
    internal static void Broadcast(Func<MonoBehaviour, Action> message) {
      s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
      foreach (MonoBehaviour mb in s_Behaviours.ToArray()) {
        Action action = message(mb);
        if (action != null && mb.m_Started && mb.m_EnabledState && !mb.m_Destroyed) Run(action, mb);
      }
    }

    internal static void Reset() {
      s_Behaviours.Clear();
      s_PendingStart.Clear();
      s_Deferred.Clear();
      s_DeferDepth = 0;
    }
  }
}

// Part of the engine stand-in: the player loop that the engine runs around the game's code. A host (or a test)
// drives it: Engine.Step() runs one frame, Engine.Run(n) runs frames until Application.Quit or n frames.
// Each frame advances the simulated clock by stepSeconds (scaled by Time.timeScale), loads a scene requested in the
// frame before, then runs Start for new behaviours, FixedUpdate (per fixed step), Update, due Invokes, coroutines,
// what was posted to the main thread's synchronization context (a continuation the game schedules on it), afterUpdate,
// LateUpdate, the cameras' rendering (nothing is drawn: the scripts on an enabled camera get OnPostRender,
// then its image effects its blank image through OnRenderImage), end-of-frame coroutines and due Destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public static class Engine {
    private sealed class InvokeEntry {
      public MonoBehaviour target;
      public string method;
      public float due;
      public float repeat;
      public bool cancelled;
    }

    private sealed class PendingDestroy {
      public Object target;
      public float due;
    }

    private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
    private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
    private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
    private static float s_FixedAccumulator;

    /// <summary>The main thread's synchronization context: what is posted to it runs in a frame, on the main thread.</summary>
    private sealed class MainThreadContext : System.Threading.SynchronizationContext {
      private readonly Queue<KeyValuePair<System.Threading.SendOrPostCallback, object>> m_Posted =
        new Queue<KeyValuePair<System.Threading.SendOrPostCallback, object>>();

      public override void Post(System.Threading.SendOrPostCallback d, object state) {
        lock (m_Posted) m_Posted.Enqueue(new KeyValuePair<System.Threading.SendOrPostCallback, object>(d, state));
      }

      public override System.Threading.SynchronizationContext CreateCopy() => this;

      /// <summary>Runs what was posted before this frame's turn; what that posts waits for the next frame.</summary>
      internal void RunPosted() {
        KeyValuePair<System.Threading.SendOrPostCallback, object>[] posted;
        lock (m_Posted) {
          posted = m_Posted.ToArray();
          m_Posted.Clear();
        }
        foreach (var call in posted) Lifecycle.Run(() => call.Key(call.Value), null);
      }

      internal void Clear() {
        lock (m_Posted) m_Posted.Clear();
      }
    }

    private static readonly MainThreadContext s_Context = new MainThreadContext();

    /// <summary>Unscaled seconds that one frame lasts on the simulated clock.</summary>
    public static float stepSeconds = 1f / 60f;

    /// <summary>Raised each frame after Update, Invokes and coroutines, before LateUpdate.</summary>
    public static event Action afterUpdate;

    /// <summary>Runs one frame of the player loop.</summary>
    public static void Step() {
      Debug.s_MainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
      System.Threading.SynchronizationContext.SetSynchronizationContext(s_Context);
      Time.Advance(stepSeconds);
      Scenes.ProcessPending();
      Lifecycle.RunStarts();
      if (Time.fixedDeltaTime > 0f) {
        s_FixedAccumulator += Time.deltaTime;
        while (s_FixedAccumulator >= Time.fixedDeltaTime) {
          s_FixedAccumulator -= Time.fixedDeltaTime;
          Time.BeginFixedStep();
          Lifecycle.Broadcast(mb => mb.m_FixedUpdate);
          Time.EndFixedStep();
        }
      }
      Lifecycle.RunStarts();
      Lifecycle.Broadcast(mb => mb.m_Update);
      RunInvokes();
      ResumeCoroutines(false);
      s_Context.RunPosted();
      Lifecycle.Run(() => afterUpdate?.Invoke(), null);
      Lifecycle.Broadcast(mb => mb.m_LateUpdate);
      Lifecycle.Broadcast(mb => mb.m_PostRender != null && mb.GetComponent<Camera>() is Camera camera && camera.isActiveAndEnabled ? mb.m_PostRender : null);
      Camera.RenderAll();
      ResumeCoroutines(true);
      RunDestroys();
      if (Application.s_QuitRequested) Quit();
    }

    /// <summary>Runs frames until Application.Quit is called or maxFrames have run; returns the number of frames run.</summary>
    public static int Run(int maxFrames) {
      int frames = 0;
      while (frames < maxFrames && !Application.s_Quit) {
        Step();
        frames++;
      }
      return frames;
    }

    /// <summary>Destroys every object, forgets queued work and restarts the clock (between tests).</summary>
    public static void Reset() {
      foreach (Object o in Object.LiveObjects())
        if (o is GameObject go && go.transform.parent == null) Object.DestroyImmediate(go);
      foreach (Object o in Object.LiveObjects()) {
        if (o is Component) o.MarkDestroyed();
        else Object.DestroyImmediate(o);
      }
      s_Coroutines.Clear();
      s_Invokes.Clear();
      s_Destroys.Clear();
      s_Context.Clear();
      s_FixedAccumulator = 0f;
      Lifecycle.Reset();
      Scenes.Reset();
      Resources.Clear();
      Time.Reset();
      Input.Reset();
      Random.InitState(0);
      Application.s_QuitRequested = false;
      Application.s_Quit = false;
    }

    private static void Quit() {
      Application.s_QuitRequested = false;
      Application.s_Quit = true;
      foreach (MonoBehaviour mb in Lifecycle.s_Behaviours.ToArray())
        if (!mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) Lifecycle.Call(mb, "OnApplicationQuit");
      PlayerPrefs.Save();
      foreach (GameObject root in Scenes.Roots()) Object.DestroyImmediate(root);
      foreach (Object o in Object.LiveObjects())
        if (o is ScriptableObject) Object.DestroyImmediate(o);
    }

    // ---- destroy ----

    internal static void ScheduleDestroy(Object target, float delay) {
      s_Destroys.Add(new PendingDestroy { target = target, due = Time.time + Math.Max(0f, delay) });
    }

    /// <summary>Destroys what is due, and in the same pass what their OnDestroy asks to destroy.</summary>
    private static void RunDestroys() {
      while (s_Destroys.Any(d => d.due <= Time.time)) {
        PendingDestroy[] due = s_Destroys.Where(d => d.due <= Time.time).ToArray();
        s_Destroys.RemoveAll(d => d.due <= Time.time);
        foreach (PendingDestroy d in due) Object.DestroyImmediate(d.target);
      }
    }

    // ---- coroutines ----

    internal static void AddCoroutine(Coroutine coroutine) => s_Coroutines.Add(coroutine);

    private static void ResumeCoroutines(bool endOfFrame) {
      s_Coroutines.RemoveAll(c => c.m_Done);
      foreach (Coroutine c in s_Coroutines.ToArray())
        if (c.Ready(endOfFrame)) c.Resume();
      s_Coroutines.RemoveAll(c => c.m_Done);
    }

    // ---- invoke ----

    internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) {
      s_Invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat });
    }

    internal static void CancelInvoke(MonoBehaviour target, string method) {
      foreach (InvokeEntry e in s_Invokes)
        if (e.target == (object)target && (method == null || e.method == method)) e.cancelled = true;
      s_Invokes.RemoveAll(e => e.cancelled);
    }

    internal static bool IsInvoking(MonoBehaviour target, string method) =>
      s_Invokes.Any(e => !e.cancelled && e.target == (object)target && (method == null || e.method == method));

    private static void RunInvokes() {
      foreach (InvokeEntry e in s_Invokes.ToArray()) {
        while (!e.cancelled && e.due <= Time.time) {
          if (e.target.m_Destroyed) {
            e.cancelled = true;
            break;
          }
          if (e.repeat > 0f) e.due += e.repeat;
          else e.cancelled = true;
          MonoBehaviour target = e.target;
          var method = Lifecycle.FindMessage(target.GetType(), e.method);
          if (method == null) {
            Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + e.method + " couldn't be called.");
            e.cancelled = true;
            break;
          }
          Lifecycle.Run(() => method.Invoke(target, null), target);
        }
      }
      s_Invokes.RemoveAll(e => e.cancelled);
    }
  }
}

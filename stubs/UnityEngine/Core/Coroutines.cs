// Stand-in for the engine's coroutine types: Coroutine, the yield instructions (WaitForSeconds on scaled time,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction)
// and AsyncOperation. A coroutine runs until its first yield when started, then resumes in the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class YieldInstruction {
  }

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float m_Seconds;
    public WaitForSeconds(float seconds) { m_Seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction {
  }

  /// <summary>
  /// Coroutine.Ready has no case for this type, so in this stub it resumes on the next frame like a
  /// null yield. In Unity it resumes after the next fixed update.
  /// </summary>
  public sealed class WaitForFixedUpdate : YieldInstruction {
  }

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
  }

  public class WaitForSecondsRealtime : CustomYieldInstruction {
    private float m_End = -1f;

    public WaitForSecondsRealtime(float time) { waitTime = time; }

    public float waitTime { get; set; }

    public override bool keepWaiting {
      get {
        if (m_End < 0f) m_End = Time.realtimeSinceStartup + waitTime;
        if (Time.realtimeSinceStartup < m_End) return true;
        m_End = -1f;
        return false;
      }
    }

    public override void Reset() { m_End = -1f; }
  }

  public sealed class WaitUntil : CustomYieldInstruction {
    private readonly Func<bool> m_Predicate;
    public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
    public override bool keepWaiting => !m_Predicate();
  }

  public sealed class WaitWhile : CustomYieldInstruction {
    private readonly Func<bool> m_Predicate;
    public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
    public override bool keepWaiting => m_Predicate();
  }

  /// <summary>An operation that completes in a later frame (scene loads, unloading assets).</summary>
  public class AsyncOperation : YieldInstruction {
    private Action<AsyncOperation> m_Completed;
    private bool m_IsDone;

    public bool isDone => m_IsDone;
    public float progress { get; internal set; }
    public bool allowSceneActivation { get; set; } = true;
    public int priority { get; set; }

    public event Action<AsyncOperation> completed {
      add {
        if (m_IsDone) value(this);
        else m_Completed += value;
      }
      remove => m_Completed -= value;
    }

    internal void Complete() {
      if (m_IsDone) return;
      progress = 1f;
      m_IsDone = true;
      Action<AsyncOperation> handlers = m_Completed;
      m_Completed = null;
      handlers?.Invoke(this);
    }
  }

  public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour m_Owner;
    internal readonly IEnumerator m_Routine;
    internal readonly string m_MethodName;
    private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
    private object m_Wait;
    private int m_WaitFrame;
    private float m_ResumeTime;
    internal bool m_Done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
      m_Owner = owner;
      m_Routine = routine;
      m_MethodName = methodName;
      m_Stack.Push(routine);
    }

    /// <summary>Whether what the coroutine waits for has come; end-of-frame waits only resume at the end of the frame.</summary>
    internal bool Ready(bool endOfFrame) {
      if (m_Done) return false;
      if (m_Wait is WaitForEndOfFrame) return endOfFrame;
      if (endOfFrame || Time.frameCount <= m_WaitFrame) return false;
      switch (m_Wait) {
        case WaitForSeconds _: return Time.time >= m_ResumeTime;
        case Coroutine c: return c.m_Done;
        case AsyncOperation op: return op.isDone;
        default: return true;
      }
    }

    /// <summary>Runs the routine (and the routines it yields) until the next thing it waits for, or its end.</summary>
    internal void Resume() {
      while (!m_Done) {
        if (m_Stack.Count == 0) {
          Stop();
          return;
        }
        IEnumerator top = m_Stack.Peek();
        bool moved;
        try {
          moved = top.MoveNext();
        } catch (Exception e) {
          Debug.LogException(e, m_Owner);
          Stop();
          return;
        }
        if (m_Done) return;
        if (!moved) {
          m_Stack.Pop();
          continue;
        }
        object yielded = top.Current;
        if (yielded is IEnumerator nested) {
          m_Stack.Push(nested);
          continue;
        }
        m_Wait = yielded;
        m_WaitFrame = Time.frameCount;
        if (yielded is WaitForSeconds seconds) m_ResumeTime = Time.time + seconds.m_Seconds;
        return;
      }
    }

    internal void Stop() {
      m_Done = true;
      m_Stack.Clear();
      m_Owner?.m_Coroutines.Remove(this);
    }
  }
}

// Stand-in for the engine's animation components (Animator, Animation, AnimationClip, AnimationState):
// they hold their parameters, clips and state; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine {
  public struct AnimatorStateInfo {
    public int shortNameHash { get; internal set; }
    public float normalizedTime { get; internal set; }
  }

  public class Animator : Behaviour {
    private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
    private AnimatorStateInfo _state;

    [SerializeField]
    private bool m_KeepAnimatorControllerStateOnDisable;

    public bool keepAnimatorControllerStateOnDisable {
      get => m_KeepAnimatorControllerStateOnDisable;
      set => m_KeepAnimatorControllerStateOnDisable = value;
    }

    /// <summary>The same number for the same name, as the engine's hashes are.</summary>
    public static int StringToHash(string name) {
      unchecked {
        int hash = (int)2166136261;
        foreach (char c in name) {
          hash = (hash ^ c) * 16777619;
        }
        return hash;
      }
    }

    public void SetBool(string name, bool value) {
      SetBool(StringToHash(name), value);
    }

    public void SetBool(int id, bool value) {
      _bools[id] = value;
    }

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
      Play(StringToHash(stateName), layer, normalizedTime);
    }

    public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
      _state = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime };
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _state;
  }

  public sealed class AnimationClip : Object { }

  public sealed class AnimationState {
    public string name { get; internal set; }
    public float normalizedTime { get; set; }

    public static implicit operator bool(AnimationState state) => state != null;
  }

  public sealed class Animation : Behaviour {
    private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

    [SerializeField]
    private AnimationClip m_Clip;

    /// <summary>The default clip.</summary>
    public AnimationClip clip {
      get => m_Clip;
      set => m_Clip = value;
    }

    /// <summary>The state of the clip of that name, or null when the animation has no such clip.</summary>
    public AnimationState this[string name] {
      get {
        if (m_Clip == null || m_Clip.name != name) {
          return null;
        }
        if (!_states.TryGetValue(name, out AnimationState state)) {
          state = new AnimationState { name = name };
          _states[name] = state;
        }
        return state;
      }
    }
  }
}

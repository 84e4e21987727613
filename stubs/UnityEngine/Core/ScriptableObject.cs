// Stand-in for the engine's UnityEngine.ScriptableObject: data objects outside any scene; CreateInstance and
// Instantiate call their Awake and OnEnable (after the serialized fields get their empty values), Destroy their
// OnDisable and OnDestroy.
using System;

namespace UnityEngine {
  public class ScriptableObject : Object {
    private bool m_Enabled;

    public static ScriptableObject CreateInstance(Type type) {
      var so = (ScriptableObject)FieldCopier.FillEmpty(FieldCopier.New(type), 0);
      so.Created();
      return so;
    }

    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    internal void Created() {
      Lifecycle.Call(this, "Awake");
      if (m_Destroyed) return;
      m_Enabled = true;
      Lifecycle.Call(this, "OnEnable");
    }

    internal override void DestroyNow() {
      if (m_Destroyed) return;
      if (m_Enabled) {
        m_Enabled = false;
        Lifecycle.Call(this, "OnDisable");
      }
      Lifecycle.Call(this, "OnDestroy");
      MarkDestroyed();
    }
  }
}

// Stand-in for the engine's UnityEngine.SerializeField: marks a private field as serialized (Instantiate copies it).
using System;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute {
  }
}

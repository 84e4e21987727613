// Stand-in for the Unity.Burst package: marks a job for the Burst compiler; jobs run as plain C# here.
using System;

namespace Unity.Burst {
  [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
  public class BurstCompileAttribute : Attribute { }
}

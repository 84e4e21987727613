// Stand-in for the Unity.Entities package's update-order attributes, read by World.
using System;

namespace Unity.Entities {
  /// <summary>The system updates before the given system in each frame.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class UpdateBeforeAttribute : Attribute {
    public Type SystemType { get; }

    public UpdateBeforeAttribute(Type systemType) {
      SystemType = systemType;
    }
  }

  /// <summary>The system updates after the given system in each frame.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class UpdateAfterAttribute : Attribute {
    public Type SystemType { get; }

    public UpdateAfterAttribute(Type systemType) {
      SystemType = systemType;
    }
  }
}

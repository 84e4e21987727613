// Stand-in for the engine's inspector attributes: markers and values the editor reads; the game's
// code only declares them.
using System;

namespace UnityEngine {
  /// <summary>Base of the attributes that change how a field shows in the inspector.</summary>
  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
  public abstract class PropertyAttribute : Attribute { }

  /// <summary>
  /// This stub inherits AllowMultiple = false from PropertyAttribute, so two headers on one field
  /// fail to compile. Unity declares HeaderAttribute with AllowMultiple = true.
  /// </summary>
  public class HeaderAttribute : PropertyAttribute {
    public readonly string header;

    public HeaderAttribute(string header) {
      this.header = header;
    }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
  public class TooltipAttribute : PropertyAttribute {
    public readonly string tooltip;

    public TooltipAttribute(string tooltip) {
      this.tooltip = tooltip;
    }
  }

  public sealed class RangeAttribute : PropertyAttribute {
    public readonly float min;
    public readonly float max;

    public RangeAttribute(float min, float max) {
      this.min = min;
      this.max = max;
    }
  }

  public sealed class MinAttribute : PropertyAttribute {
    public readonly float min;

    public MinAttribute(float min) {
      this.min = min;
    }
  }

  public class TextAreaAttribute : PropertyAttribute {
    public readonly int minLines;
    public readonly int maxLines;

    public TextAreaAttribute() : this(3, 3) { }

    public TextAreaAttribute(int minLines, int maxLines) {
      this.minLines = minLines;
      this.maxLines = maxLines;
    }
  }

  /// <summary>
  /// Unity's MultilineAttribute carries a line count (three by default); this stub has none.
  /// </summary>
  public sealed class MultilineAttribute : PropertyAttribute { }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class SpaceAttribute : PropertyAttribute {
    public readonly float height;

    public SpaceAttribute() : this(8) { }

    public SpaceAttribute(float height) {
      this.height = height;
    }
  }

  public sealed class ColorUsageAttribute : PropertyAttribute {
    public readonly bool showAlpha;
    public readonly bool hdr;

    public ColorUsageAttribute(bool showAlpha, bool hdr) {
      this.showAlpha = showAlpha;
      this.hdr = hdr;
    }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class HideInInspector : Attribute { }
}

namespace UnityEngine.Serialization {
  /// <summary>Names the field's earlier serialized names.</summary>
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class FormerlySerializedAsAttribute : Attribute {
    public string oldName { get; }

    public FormerlySerializedAsAttribute(string oldName) {
      this.oldName = oldName;
    }
  }
}

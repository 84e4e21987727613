// Stand-in for the engine's class and method attributes that the editor and the player read.
using System;

namespace UnityEngine {
  /// <summary>Adds the asset type to the editor's create menu.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CreateAssetMenuAttribute : Attribute {
    public string menuName { get; set; }
    public string fileName { get; set; }
    public int order { get; set; }
  }

  /// <summary>The component types that this one needs on its GameObject.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  public sealed class RequireComponent : Attribute {
    public readonly Type[] requiredComponents;

    public RequireComponent(Type requiredComponent) {
      requiredComponents = new[] { requiredComponent };
    }

    /// <summary>
    /// This stub takes one or two required types, unlike Unity, whose RequireComponent also has a
    /// three-type constructor.
    /// </summary>
    public RequireComponent(Type requiredComponent, Type requiredComponent2) {
      requiredComponents = new[] { requiredComponent, requiredComponent2 };
    }
  }

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public sealed class ContextMenu : Attribute {
    public readonly string menuItem;
    public readonly bool validate;

    public ContextMenu(string itemName) : this(itemName, false) { }

    /// <summary>
    /// Unity also has a constructor with a menu priority; this stub has none.
    /// </summary>
    public ContextMenu(string itemName, bool isValidateFunction) {
      menuItem = itemName;
      validate = isValidateFunction;
    }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute {
    public string componentMenu { get; }

    public AddComponentMenu(string menuName) {
      componentMenu = menuName;
    }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteAlways : Attribute { }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteInEditMode : Attribute { }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class ImageEffectOpaque : Attribute { }
}

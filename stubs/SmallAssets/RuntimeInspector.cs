// Stand-ins for the Runtime Inspector & Hierarchy asset (namespace RuntimeInspectorNamespace), used
// by the game's modding asset browser: the hierarchy lists pseudo-scenes of transforms, the
// inspector holds the object it shows, the skin holds colours and font. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeInspectorNamespace
{
  public class RuntimeHierarchy : MonoBehaviour
  {
    readonly Dictionary<string, List<Transform>> pseudoScenes = new Dictionary<string, List<Transform>>();

    public void AddToPseudoScene(string scene, Transform transform)
    {
      if (!pseudoScenes.TryGetValue(scene, out var transforms))
        pseudoScenes[scene] = transforms = new List<Transform>();
      transforms.Add(transform);
    }

    public void DeleteAllPseudoScenes()
    {
      pseudoScenes.Clear();
    }
  }

  public class RuntimeInspector : MonoBehaviour
  {
    public object InspectedObject { get; private set; }

    public void Inspect(object obj)
    {
      InspectedObject = obj;
    }
  }

  public class UISkin : ScriptableObject
  {
    public Font Font;
    public int FontSize = 12;
    public Color BackgroundColor = Color.grey;
    public Color TextColor = Color.black;
    public Color ScrollbarColor = Color.grey;
    public Color ButtonBackgroundColor = Color.white;
    public Color ButtonTextColor = Color.black;
    public Color InputFieldTextColor = Color.black;
    public Color SelectedItemBackgroundColor = Color.white;
    public Color SelectedItemTextColor = Color.black;
  }

  /// <summary>An item of the asset's recycled list view.</summary>
  public class RecycledListItem : MonoBehaviour
  {
  }
}

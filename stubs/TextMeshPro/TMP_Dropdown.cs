// Stand-in for TextMesh Pro's dropdown: holds its option labels.
using System.Collections.Generic;
using UnityEngine.UI;

namespace TMPro
{
  public class TMP_Dropdown : Selectable
  {
    public readonly List<string> options = new List<string>();

    public void ClearOptions()
    {
      options.Clear();
    }

    public void AddOptions(List<string> labels)
    {
      options.AddRange(labels);
    }
  }
}

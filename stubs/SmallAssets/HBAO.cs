// Stand-in for the HBAO (horizon-based ambient occlusion) camera effect: holds its settings and
// its enabled state; nothing is rendered.
using UnityEngine;

public class HBAO_Core : MonoBehaviour
{
  [System.Serializable]
  public struct AOSettings
  {
    public float radius;
  }

  [SerializeField]
  AOSettings _aoSettings;

  public AOSettings aoSettings
  {
    get => _aoSettings;
    set => _aoSettings = value;
  }
}

public class HBAO : HBAO_Core
{
}

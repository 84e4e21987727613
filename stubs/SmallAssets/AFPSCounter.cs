// Stand-in for CodeStage's Advanced FPS Counter component: holds its operation mode; nothing is shown.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
  public enum OperationMode
  {
    Disabled,
    Normal
  }

  public class AFPSCounter : MonoBehaviour
  {
    public OperationMode OperationMode { get; set; } = OperationMode.Normal;
  }
}

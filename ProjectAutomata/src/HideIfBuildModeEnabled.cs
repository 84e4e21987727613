/*
 * Each frame, hides a canvas group while the chosen build mode is enabled and shows it otherwise.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class HideIfBuildModeEnabled : MonoBehaviour
  {
    public BuildModeType type;

    public CanvasGroup canvasGroup;

    public void Update()
    {
      bool hidden = false;
      switch (type)
      {
        case BuildModeType.Buildings:
          hidden = BuildBuildingMode.instance.enabled;
          break;
        case BuildModeType.Networks:
          hidden = BuildModeConnectivityNetwork.instance.enabled;
          break;        
      }

      // Changing alpha and the raycast flags, rather than deactivating the object, keeps Update
      // running, so the group can reappear when the mode ends.
      canvasGroup.alpha = hidden ? 0 : 1;
      canvasGroup.interactable = canvasGroup.blocksRaycasts = !hidden;
    }

    public enum BuildModeType
    {
      Buildings,
      Networks,
    }
  }
}

/*
 * Picks one of two local scales and toggles two sets of objects once at Start, depending on
 * whether the screen height or width is strictly above value. With value 1080 and a screen 1080
 * pixels high, HeightAbove is false, so scaleFalse applies and the enabledOnFalse objects are
 * activated.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class UiScale : MonoBehaviour
  {
    public enum ScalingCondition
    {
      HeightAbove,
      WidthAbove
    }

    public ScalingCondition condition;
    public float value;
    public Vector3 scaleFalse;
    public Vector3 scaleTrue;
    public GameObject[] enabledOnFalse;
    public GameObject[] enabledOnTrue;

    public void Start()
    {
      var isAbove = false;
      switch (condition)
      {
        case ScalingCondition.HeightAbove:
          isAbove = Screen.height > value;
          transform.localScale = isAbove ? scaleTrue : scaleFalse;
          break;
        case ScalingCondition.WidthAbove:
          isAbove = Screen.width > value;
          transform.localScale = isAbove ? scaleTrue : scaleFalse;
          break;
      }
      ToggleAll(enabledOnFalse, !isAbove);
      ToggleAll(enabledOnTrue, isAbove);
    }

    private void ToggleAll(GameObject[] gos, bool state)
    {
      foreach (var go in gos)
      {
        go.SetActive(state);
      }
    }
  }
}

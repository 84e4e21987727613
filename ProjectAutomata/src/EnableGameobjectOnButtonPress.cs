/*
 * Activates go in any frame where the assigned InputButton or the named button is pressed. The
 * named button is checked even when inputButton is unset, and go is never deactivated here.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class EnableGameobjectOnButtonPress : MonoBehaviour
  {
    public string buttonName;
    public InputButton inputButton;

    public GameObject go;

    public void Update()
    {
      if (inputButton && InputManager.GetButtonDown(inputButton) || InputManager.GetButtonDown(buttonName))
      {
        go.SetActive(true);
      }
    }
  }
}

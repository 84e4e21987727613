/*
 * Mirrors a master toggle: each frame this toggle copies the master's state, and changes made here
 * are written back to the master.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class ToggleSync : MonoBehaviour
  {
    public Toggle thisToggle;
    public Toggle masterToggle;

    public void OnValueChanged(bool b) {
      masterToggle.isOn = b;
    }

    public void Update() {
      thisToggle.isOn = masterToggle.isOn;
    }
  }
}

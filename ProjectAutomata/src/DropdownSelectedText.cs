/*
 * Each frame, copies the text of the selected option of the Dropdown on this object into
 * selectedText, or an empty string when the value is negative.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class DropdownSelectedText : MonoBehaviour
  {
    public string selectedText;

    public void Update()
    {
      var dropdown = GetComponent<Dropdown>();

      if (dropdown.value < 0)
      {
        selectedText = "";
        return;
      }
      
      selectedText = dropdown.options[dropdown.value].text;
    }
  }
}
